/*
 * Shows a video on this object's renderer, with an animated loading strip until the video is ready
 * and an error image if a download fails. Awake prepares the materials, creates the platform
 * player through VideoPlayerFactory and resolves the video path. A local file goes straight to the
 * running state. A remote URL either reuses a cached file named after the nearest ZalraVikTarget's
 * NFTDataName or flags a download. Update drives the small PlayState machine, and the download
 * callbacks move it to running or error. Disabling after an error resets it to loading so the
 * download is retried.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using Ripple.Operation;

public class VideoPlayer : MonoBehaviour {

    public string m_localPath;
    public string m_webUrl;
    public bool m_isLocal;
    public bool m_isLoop;
    public bool m_isFirstCreate = true;
    private BaseVideoPlayer bvp;

    protected enum PlayState
    {
        loading,
        running,
        error
    }

    protected enum EnableState
    {
        enable,
        disable,
    }

    private Material m_mLoad;
    private Material m_mPlay;
    private Texture2D m_tLoad;
    private Texture2D m_tError;

    private string m_videoPath;
    /// <summary>
    /// The first OnEnable comes right after Awake and does not open the video; later enables reopen
    /// it unless the state is still loading.
    /// </summary>
    private bool m_isFirstOnEnable = true;

    public Material PlayMaterial
    {
        get { return m_mPlay; }
    }

    /// <summary>
    /// m_needDownLoad asks Update to start a download, and m_isdownLoading keeps a second one from
    /// starting while the first is pending.
    /// </summary>
    private bool m_needDownLoad = false;
    private bool m_isdownLoading = false;
    private ZalraVikEngine m_zalravikEngine;
    /// <summary>
    /// Set only when PlayVideo has switched the renderer to the play material; while it stays false
    /// in running state, Update keeps calling PlayVideo.
    /// </summary>
    private bool m_is_movie_texture_bool = false;
    protected PlayState m_playState;
    protected EnableState m_enableState;
    /// <summary>
    /// Local scale captured at the end of Awake, restored in OnDisable after HandleDownLoadError
    /// has resized the object.
    /// </summary>
    private Vector3 scale;

   protected void Awake()
    {
        if (m_mLoad == null)
        {
            // Each player gets its own copy, so one player's error image stays on that player.
            m_mLoad = new Material(Resources.Load<Material>("Materials/ZALRAVIK_LOADING"));
        }

        if (m_mPlay == null)
        {
            // Unlike m_mLoad this is the loaded asset itself, not a copy, so the offset and scale
            // set below apply to every renderer sharing it.
            m_mPlay = Resources.Load<Material>("Materials/ZALRAVIK_VIDEO");
        }

        m_mPlay.SetTextureOffset("_MainTex", new Vector2(0, 0));
        m_mPlay.SetTextureScale("_MainTex", new Vector2(1, 1));

         if (m_tLoad == null)
         {
             m_tLoad = Resources.Load<Texture2D>("loading");
 
         }
 
         if (m_tError == null)
         {
             m_tError = Resources.Load<Texture2D>("error");
         }

        m_mLoad.mainTexture = m_tLoad;
        // Offset (1, -0.2) with scale (-1, -0.2) shows a band one fifth of the texture high,
        // mirrored on both axes: the first frame of the loading strip.
        m_mLoad.SetTextureOffset("_MainTex", new Vector2(1f, -0.2f));
        m_mLoad.SetTextureScale("_MainTex", new Vector2(-1, -0.2f));
        m_playState = PlayState.loading;

        m_enableState = EnableState.disable;

        GetComponent<Renderer>().material = m_mLoad;
      
        bvp = VideoPlayerFactory.create(this);
        // Loop is only assigned here, so changing m_isLoop after Awake has no effect.
        bvp.Loop = m_isLoop;

        bvp.CopyVideoFileToPlatform(m_localPath);

        InitVideoPlayer();

        // Taken after InitVideoPlayer, which never changes the transform, so this is the scale the
        // object started with.
        scale = transform.localScale;
    }

    protected void OnEnable()
	{
        m_enableState = EnableState.enable;

        if (m_isFirstOnEnable)
        {
            m_isFirstOnEnable = false;
        }
        else
        {
            // A pending download plays the video itself from OnDownLoadVideoSucccess.
            if (m_playState == PlayState.loading)
            {
                return;
            }

            PlayVideo();
            
        }
	}


    protected void Start()
    {
        m_zalravikEngine = GetZalravikEngine();
    }

    protected void FixedUpdate()
    {
        bvp.FixedUpdate();
    }

    protected void Update()
    {
        switch (m_playState)
        {
            case PlayState.loading:
                // The flag pair makes this fire once per loading period, not once per frame.
                if (m_needDownLoad && !m_isdownLoading)
                {
                    m_isdownLoading = true;

                    // Without a ZalraVikEngine in the scene both flags are cleared, no download
                    // runs and the strip keeps animating.
                    if (m_zalravikEngine == null)
                    {
                        m_needDownLoad = false;
                        m_isdownLoading = false;
                    }
                    else
                    {
                        m_needDownLoad = false;
                        DownLoadVideo();
                    }
                }
                UpdateLoading();
                break;
            case PlayState.running:
                bvp.UpdateTexture();

                // PlayVideo sets the flag only when Open returns nonzero while a movie texture
                // exists; otherwise this branch calls PlayVideo again on the next frame.
                if (bvp.MovieTexture != null && !m_is_movie_texture_bool)
                {
                    PlayVideo();
                }
                break;
            case PlayState.error:
                break;
            default:
                break;
        }
    }

    protected void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            if (Application.isPlaying)
            {
                // Deactivating the object runs OnDisable, which pauses the player.
                gameObject.SetActive(false);
            }
        }
    }

    protected void OnDisable()
    {
        // Undoes HandleDownLoadError: the loading texture, strip mapping and original scale come
        // back, and m_needDownLoad makes the next enabled Update retry the download.
        if (m_playState == PlayState.error)
        {
            m_needDownLoad = true;
            m_mLoad.mainTexture = m_tLoad;
            transform.localScale = scale;
            m_mLoad.SetTextureOffset("_MainTex", new Vector2(1f, -0.2f));
            m_mLoad.SetTextureScale("_MainTex", new Vector2(-1, -0.2f));
            m_playState = PlayState.loading;
        }

        m_enableState = EnableState.disable;

        if (bvp != null)
        {
            bvp.Pause(); 
        }
    }

    protected void OnDestroy()
    {
        if (bvp != null)
        {
            bvp.Pause();
            bvp = null;
        }
    }

    protected void OnApplicationQuit()
    {
        if (bvp != null)
        {
            bvp.Pause();
            bvp = null;
        }
    }

    public void DownLoadVideo()
    {
        DownloadTask task = new DownloadTask()
        {
            player = this,
        };

        task.id = GetCurrentTargetID();
        task.url = m_videoPath;

        // The cache directory is created before the URL and network checks, so it exists even when
        // those checks fail.
        task.videoPath = Path.Combine(ZalraVikFileUtil.getCloudResourcePath() , "Video");

        if (!Directory.Exists(task.videoPath))
        {
            Directory.CreateDirectory(task.videoPath);
        }

		if (string.IsNullOrEmpty(task.url))
		{
			OnDownLoadVideoFail("url is null or empty");
			return;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnDownLoadVideoFail("Network unavaliable");
			return;
		}

		Request request = new Request(task.url, null);
		// 600 seconds, that is ten minutes.
		request.Timeout = new TimeSpan(0, 0, 600);
		request.OnComplete.Add(task.HandleComplete);
		request.OnProgress.Add((entry,p)=>
		{
			LogUtil.Log(p);
		});

		Single<Ripple.Operation.Queue>.instance().Add(request, false);
    }

    /// <summary>
    /// Carries the target id, URL and cache directory to the completion callback, which runs after
    /// this method has returned.
    /// </summary>
    private sealed class DownloadTask
    {
        public string videoPath;
        public string id;
        public string url;
        public VideoPlayer player;

        internal void HandleComplete(Entry entry)
        {
            var request = (Request)entry;

            if (request.error != null)
            {
                LogUtil.Log("downLoadVideo error: " + request.error);
                player.OnDownLoadVideoFail(request.error.ToString());
                return;
            }

            // For an id of "poster" the file is <cloud resource path>/Video/poster.mp4, the same
            // path InitVideoPlayer builds for a cached video.
            string filePath = Path.Combine(videoPath, id + ".mp4");

            // The whole response is read into memory, written to the cache, recorded against its
            // URL, and only then is the temporary response file deleted.
            ZalraVikFileUtil.saveByte(File.ReadAllBytes(request.responseFile), filePath);

            ZalraVikUtils.updateVideoList(id, url);

            File.Delete(request.responseFile);
            
            LogUtil.Log("downLoadVideo success");
			
            player.OnDownLoadVideoSucccess(filePath);
        }
    }

    /// <summary>
	/// 下载视频回调
	/// </summary>
	/// <param name="videoPath">视频路径</param>
    private void OnDownLoadVideoSucccess(string videoPath)
	{
        m_needDownLoad = false;
		m_isdownLoading = false;
        m_videoPath = videoPath;
		m_playState = PlayState.running;

        // If the object is disabled, nothing plays now; the state is running, so a later non-first
        // OnEnable opens the video.
        if (m_enableState == EnableState.enable)
        {
            m_isFirstOnEnable = false;
            PlayVideo();
        }
	}

	/// <summary>
	/// 下载视频失败
	/// </summary>
	private void OnDownLoadVideoFail(string error)
	{
		m_needDownLoad = false;
		m_isdownLoading = false;
		// In error state Update does nothing until OnDisable puts the state back to loading.
		m_playState = VideoPlayer.PlayState.error;
        HandleDownLoadError();
		LogUtil.Log("DownLoad Video Fail:" + error);
	} 

    private void InitVideoPlayer()
    {
        if (m_isLocal)
        {
            m_videoPath = Path.Combine(Application.streamingAssetsPath, m_localPath);
			
            // On Android the path is redirected from streaming assets to the temporary cache,
            // using the same relative name.
            bool needCopy = (Application.platform == RuntimePlatform.Android);
            if (needCopy) {
                m_videoPath = Path.Combine(Application.temporaryCachePath, m_localPath);
            }

            m_playState = VideoPlayer.PlayState.running;
        }
        else
        {
            m_videoPath = m_webUrl;

            string currentId = GetCurrentTargetID();
            // Without a parent ZalraVikTarget no download is requested, and the state stays
            // loading, so the strip animates indefinitely.
            if (string.IsNullOrEmpty(currentId)) {
                return;
            }

            bool needUpdate = ZalraVikUtils.needUpdateVideo(currentId, m_videoPath);

            // A download is left for Update to start; otherwise the cached file named after the
            // target id is opened directly.
            if (needUpdate) {
                m_needDownLoad = true;
                m_playState = VideoPlayer.PlayState.loading;
            } else {
                m_videoPath = Path.Combine(ZalraVikFileUtil.getCloudResourcePath() + "/Video", currentId+".mp4");
                m_playState = VideoPlayer.PlayState.running;
            }
        }
    }

    private void PlayVideo()
    {
         // A zero return from Open counts as bOpen; the material swap below happens only for a
         // nonzero return.
         bool bOpen = bvp.Open(m_videoPath) == 0;

		if (!bOpen && bvp.MovieTexture != null)
		{
			GetComponent<Renderer>().material = m_mPlay;
            m_is_movie_texture_bool = true;
		}
		else
		{
			m_is_movie_texture_bool = false;
		}

		bvp.Play();
    }

    private string GetCurrentTargetID()
    {
        string currentTargetId = null;
        if (null == gameObject)  return currentTargetId;

        Transform t = gameObject.transform.parent;
        if (null == t) return currentTargetId;

        bool found = false;

        // Walks up the parents and takes NFTDataName from the nearest ZalraVikTarget. The result
        // is null if none is found.
        while (!found && t != null)
        {
            ZalraVikTarget target = t.GetComponent<ZalraVikTarget>();
            if (target != null)
            {
                currentTargetId = target.NFTDataName;
                found = true;
            }
            else {
                t = t.parent;
            }
        }
        return currentTargetId;
    }

    private ZalraVikEngine GetZalravikEngine()//获取HIAR引擎
    {
        return FindObjectOfType<ZalraVikEngine>();
    }

	private void UpdatePlaying()//更新正在播放的情况
	{
        bvp.UpdateTexture();
	}

	private void UpdateLoading()
	{
        if (m_playState == PlayState.error)
        {
           	return;
        }

		// The frame steps six times a second through 0 to 4; at Time.time 1.0 it is 6 % 5 = 1.
		int frame = (int)(Time.time * 6);    
		frame = frame % 5;
        Vector2 scale = new Vector2(-1, -0.2f);

		float offsetYIndex = 0;
		float offsetX = frame % 5;

        // offsetYIndex is 0, so x stays 1, and y is -0.2 - 0.2 * frame: frame 1 gives -0.4 and
        // frame 4 gives -1.0, moving the band one fifth per step.
        m_mLoad.SetTextureOffset("_MainTex", new Vector2(1f - offsetYIndex * scale.x, scale.y + offsetX * scale.y));

        m_mLoad.SetTextureScale("_MainTex", scale);
	}

	private void HandleDownLoadError()
	{
      	if (transform == null)
       	return;
     	if (m_tError == null)
     	return;
     		int w = m_tError.width;
     	int h = m_tError.height;
     	// Local x is treated as height and z as width, and the smaller of the two becomes the
     	// fitted side.
     	float parentHeight = transform.localScale.x;
     	float parentWidth = transform.localScale.z;
     		float toScaleHeight = parentWidth >= parentHeight ? parentHeight : parentWidth;
     	// With scale x 2, z 1 and a 200 by 100 texture: toScaleHeight is 1, newWidth is 2, so the
     	// result below is (2, 0, 1).
     	float newHeight = h * toScaleHeight / w;
     	float newWidth = w * toScaleHeight / h;
     	float newScaleWidth = toScaleHeight == parentHeight ? parentHeight : newWidth;
     	float newScaleHeight = toScaleHeight == parentWidth ? parentWidth : newHeight;
     		// Y is set to zero, flattening the object.
     		transform.localScale = new Vector3(newScaleWidth, 0, newScaleHeight);
     	m_mLoad.mainTexture = m_tError;
      	// Offset 0 and scale 1 show the whole error image without the strip's mirroring.
      	m_mLoad.SetTextureOffset("_MainTex", new Vector2(0, 0));
     	m_mLoad.SetTextureScale("_MainTex", new Vector2(1, 1));
     	GetComponent<Renderer>().material = m_mLoad;
  	}


    
}
