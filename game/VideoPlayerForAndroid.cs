using System.Runtime.InteropServices;
using UnityEngine;

/*
 * 视频播放安卓子类
 * 实现安卓系统相关的视频播放逻辑
 * */
public class VideoPlayerForAndroid : BaseVideoPlayer
{
    public static VideoPlayerForAndroid instance;
    [DllImport("ZalraVik_Unity", EntryPoint = "InitMediaPlayer")]
    static extern bool InitMediaPlayer(int textureID);

    [DllImport("ZalraVik_Unity", EntryPoint = "InitMediaPlayer2")]
    static extern bool InitMediaPlayer2(System.IntPtr surface);

    [DllImport("ZalraVik_Unity", EntryPoint = "Android_Video_CMD1")]
    static extern bool Android_Video_CMD1(string methodName, string sourcePath);

    [DllImport("ZalraVik_Unity", EntryPoint = "Android_Video_CMD2")]
    static extern bool Android_Video_CMD2(string methodName);

    [DllImport("ZalraVik_Unity", EntryPoint = "Android_Video_CMD3")]
    static extern bool Android_Video_CMD3(string methodName, bool isLooping);

    [DllImport("ZalraVik_Unity", EntryPoint = "Android_Video_CMD4")]
    static extern bool Android_Video_CMD4(string methodName, int cmd);

    [DllImport("ZalraVik_Unity", EntryPoint = "CreateMediaPlayer")]
    static extern bool CreateMediaPlayer();

     [DllImport("ZalraVik_Unity", EntryPoint = "GetCurrTextureID")]
    static extern int GetCurrTextureID();

    [DllImport("ZalraVik_Unity", EntryPoint = "BindMediaPlayerWithTextureID")]
    static extern bool BindMediaPlayerWithTextureID(int textureID);

    [DllImport("ZalraVik_Unity", EntryPoint = "ReleaseMediaPlayer")]
    static extern void ReleaseMediaPlayer();

    [DllImport("ZalraVik_Unity", EntryPoint = "isPlaying")]
    static extern bool isPlaying();

    [DllImport("ZalraVik_Unity", EntryPoint = "Media_Surface")]
    static extern System.IntPtr Media_Surface(int surfaceTexId);

    [DllImport("ZalraVik_Unity", EntryPoint = "GetRenderEventFunc")]
    static extern System.IntPtr GetRenderEventFunc();

    private int nativeTextureID;
    private string openedResource;
    private int isDoOpen;

    private int showDelayFrames;

    public VideoPlayerForAndroid(VideoPlayer player) : base(player) { }

    

    
    public  void initRender(){
        
        GL.IssuePluginEvent(GetRenderEventFunc(), 0);

    }


    
    public override int Play()
    {
        if (isDoOpen == 0)
        {
            prepareAsync();
        }
        else  {
            Android_Video_CMD2("start");
        }
        return 0;
    }

    public override int Pause()
    {
        if (isMediaPlaying() && !IsNeedBindingTextureId())
        {
            Android_Video_CMD2("pause");
        }
        return 0;
    }

    public override int Stop()
    {
        Android_Video_CMD2("stop");
        nativeTextureID = 0;
        return 0;
    }

    public override int Open(string resource)
    {
        //--视频渲染首次初始化，第一次才会执行
        if(m_movieTexture == null ){  
            m_movieTexture = new Texture2D(960, 540, TextureFormat.RGBA32, false);
        }
        m_gameObject.PlayMaterial.mainTexture = m_movieTexture;

        LogUtil.Log("-----ZalraVik nativeTextureID------------"+nativeTextureID);
        if(nativeTextureID == 0 || nativeTextureID != GetCurrTextureID() || resource != openedResource){
            nativeTextureID =  m_movieTexture.GetNativeTextureID();
            openedResource = resource;
            Android_Video_CMD2("pause");
            Android_Video_CMD2("reset");
            CreateMediaPlayerOnTextureId(nativeTextureID);

            LogUtil.Log("-----ZalraVik resource------------" + resource);
            if (!string.IsNullOrEmpty(resource))
            {
                setDataSource(resource);//加载数据
                setLooping(m_loop);
            }
            showDelayFrames = -1;

            //隐藏3d模型对象，不然客户端可以看到黑色的背景
            m_gameObject.GetComponent<Renderer>().enabled = false;
            isDoOpen = 0;
        }
        else {
            isDoOpen = 1;
            Play();
        }
        return isDoOpen;
    }

    public override void FixedUpdate()
    {
        if(showDelayFrames == -1) return;
        if(showDelayFrames < 20){
            showDelayFrames++;
            return;
        }

        m_gameObject.GetComponent<Renderer>().enabled = true;
    }
    private void ResetShowDelay(){
        showDelayFrames = 0;
        m_gameObject.GetComponent<Renderer>().enabled = false;

        UnityEngine.Debug.Log("videoplayer  ResetNum");
    }

    public void CreateMediaPlayerOnTextureId(int textureId){
        LogUtil.Log("---ZalraVik CreateMediaPlayerOnTextureId  textureId ---" + textureId);

        CreateMediaPlayer();
        BindMediaPlayerWithTextureID(textureId);
    }
   
    public override int Close()
    {
        Android_Video_CMD2("reset");
        nativeTextureID = 0;
        return 0;
    }

    public bool Loop
    {
        get { return m_loop; }
        set
        {
            m_loop = value;
        }
    }

    //----------------api---------------------

    public void onPrepared(string str)
    {
        LogUtil.Log("-------------onPrepared------------"+str);
        isDoOpen = 1;
        ResetShowDelay();
        Play();
    }


    public void setDataSource(string VideoPath)
    {
        Android_Video_CMD1("setDataSource", VideoPath);
      
    }

    public override int prepareAsync()
    {
        instance = this;
#if UNITY_ANDROID
        Android_Video_CMD2("prepareAsync");
#endif

        return 0;
    }

    public override int prepare()
    {
        instance = this;
#if UNITY_ANDROID
        Android_Video_CMD2("prepare");
#endif
        return 0;
    }

    public  void setLooping(bool isLoop)
    {
        Android_Video_CMD3("setLooping", isLoop);
    }

    public void seekTo(int msec)
    {
        Android_Video_CMD4("seekTo", msec);
    }

    public void Release()
    {
        ReleaseMediaPlayer();
    }

    public bool isMediaPlaying()
    {
        return isPlaying();
    }

    public override int UpdateTexture(){
        GL.IssuePluginEvent(GetRenderEventFunc(), 5); //调用C++ 渲染方法
        return 0;
    }

    public override void CopyVideoFileToPlatform(string path){
        LogUtil.Log("-----CopyVideoFileToPlatform type------------"+path);
        string _fullFilePath = path;
        int videoType = GetVideoType(path);
        LogUtil.Log("-----CopyVideoFileToPlatform type------------"+videoType);
        bool isNative = videoType==0;
        if (isNative){
            _fullFilePath = System.IO.Path.Combine(UnityEngine.Application.temporaryCachePath, _fullFilePath);
        }
        LogUtil.Log("VideoPlayerload video------------" + _fullFilePath + "'");

        if(System.IO.File.Exists(_fullFilePath)){
            return;
        }
        string sourcePath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, path);

        WWW www = new WWW(sourcePath);
        while(!www.isDone ){
            
        }
        if (string.IsNullOrEmpty(www.error))
        {
            System.IO.File.WriteAllBytes(_fullFilePath, www.bytes);
        }
        else
        {
            LogUtil.Log("VideoPlayerError unpacking '" + sourcePath + "'");
        }
        www.Dispose();
    }

    public override bool IsNeedBindingTextureId(){
        return nativeTextureID==0 ||  nativeTextureID!= GetCurrTextureID();
    }

}
