/*
 * Plays video on iOS and Mac through native functions, copying each decoded frame into a Unity
 * texture. Open, Close, Play, Pause and Stop send string commands to one shared native player, and
 * a static owner field makes a second instance close the first one's video before opening its own.
 * Each UpdateTexture call first asks the native side for the frame size until a texture exists,
 * then pulls pixels into a pinned Color32 array and uploads them. The renderer stays hidden until
 * ten UpdateTexture calls after the first frame, counting the one that calls Play.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
///  视频播放器封装， for ios, for mac
/// </summary>
public class VideoPlayerForiOS: BaseVideoPlayer
{
    [DllImport ("__Internal",CharSet=CharSet.Ansi,EntryPoint="OS_Video_Open")]
    private static extern bool OS_Video_Open(string path);
    [DllImport ("__Internal",CharSet=CharSet.Ansi,EntryPoint="OS_Video_CMD")]
    private static extern bool OS_Video_CMD(string cmd);
    [DllImport ("__Internal", EntryPoint="OS_Video_Update")]
    [return:MarshalAs(UnmanagedType.I1)]
    private static extern bool OS_Video_Update(int textureID);
    [DllImport ("__Internal", EntryPoint="OS_Video_Update_buffer")]
    [return:MarshalAs(UnmanagedType.I4)]
    private static extern int OS_Video_Update_buffer(System.IntPtr colors32);
    [DllImport ("__Internal", EntryPoint="OS_Video_Get_Size")]
    [return:MarshalAs(UnmanagedType.I4)]
    private static extern int OS_Video_Get_Size(System.IntPtr info);

	/// <summary>
	/// Lets the owning instance return early from Open instead of reopening an already open video.
	/// </summary>
	private bool is_video_opened = false;
	private bool use_native =false;
	private Color32[] _video_color_arrays;
	private int texture_w = 0;
	private int texture_h = 0;
	private int nativeTextureID = 0;
	private int last_nativeTextureID = 0;
	private int _video_frame_check_cnt=0;//视频帧更新检查计数
	private int skip_first_frame_count=0;// for android first frame bug
	private bool create_texture_bool=false;
	/// <summary>
	/// The instance whose video the native player currently holds; Open compares against it to
	/// decide whether to close another instance's video.
	/// </summary>
	private static VideoPlayerForiOS last_video_player;
	bool  m_isFirstOpenForMac=true;
	bool m_is_mainTexture = false;
	private int SkipNum;
	/// <summary>
	/// Static, so it is shared by all instances: it stays false until a texture exists, and Open
	/// resets it when ownership changes so the new owner queries the size again.
	/// </summary>
	private static bool changeTagretBool;

	public VideoPlayerForiOS(VideoPlayer player) : base(player) { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int Play()
	{
		int ret = 0;
		// Until a texture exists, Play only hides the renderer and returns 1 without resuming
		// native playback.
		if(!changeTagretBool)
		{
			m_gameObject.GetComponent<Renderer>().enabled =false;
			ret = 1;
			return ret;
		}

		// Set by UpdateTexture on the first frame so the material gets the movie texture exactly
		// once before playback resumes.
		if(m_is_mainTexture)
		{
			m_gameObject.GetComponent<Renderer>().enabled =false;
			m_gameObject.PlayMaterial.mainTexture=m_movieTexture;
			m_is_mainTexture = false;
		}

		OS_Video_CMD ("resume");

		return ret;

	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int Stop()
	{
		OS_Video_CMD ("stop");
		return 0;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int Pause()
	{
		OS_Video_CMD ("pause");
		return 0;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int Open(string resource)
	{
		if(null == last_video_player){
			last_video_player=this;
		}

		bool isOwner= last_video_player == this;

		// Open only calls the native open when the current owner has no open video, or after
		// another instance's video has been closed.
		if(isOwner)
		{
			if(is_video_opened)
			{
				return 0;
			}
		}
		else
		{
			OS_Video_CMD("close");// close first
			is_video_opened=false;
			changeTagretBool = false;
			last_video_player=this;
		}

		if(!OS_Video_Open (resource))
		{
			Debug.Log("open action failed");
			return 1;
		}
		is_video_opened=true;
		 //设置video循环播放
		if( this.m_loop)
		{
			OS_Video_CMD("loop");
		}
		else
		{
			OS_Video_CMD("noloop");
		}

		return 0;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int Close()
	{
		OS_Video_CMD ("close");
		is_video_opened=false;
		return 0;
	}
	 
	// play film
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int UpdateTexture ()
	{
		if(!changeTagretBool)
		{
			if (get_video_size_for_texture ()) {
				create_texture();
			}
		}

		if(changeTagretBool)
		{
			// On the first call after create_texture, skip_first_frame_count is 1, so
			// create_texture_bool is cleared and the first-frame block below runs in this same
			// call.
			update_texture();
			if (create_texture_bool) {
				if (skip_first_frame_count == 1) {
					create_texture_bool = false;
				}
			}
		}

		// Example: the call that runs Play sets SkipNum to 1, and nine more calls bring it to 10,
		// which shows the renderer. Setting create_texture_bool to true then stops this block,
		// because skip_first_frame_count is -1 and never clears it again.
		if (!create_texture_bool) {
			if (m_isFirstOpenForMac) {
				m_is_mainTexture = true;
				Play();
				m_isFirstOpenForMac = false;
				SkipNum = 0;
			}

			SkipNum++;
			if(SkipNum == 10){
				m_gameObject.GetComponent<Renderer> ().enabled = true;
				m_isFirstOpenForMac = true;
				skip_first_frame_count = -1;
				create_texture_bool = true;
			}
		}
		 return 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private  void create_texture()
	{
		TextureFormat textureFormat_texture2D = TextureFormat.RGBA32;
		// use_native is false here, so ARGB32 is used and a managed pixel buffer of width times
		// height is allocated.
		if (!use_native) {
			textureFormat_texture2D = TextureFormat.ARGB32;
		}
		if (null == m_movieTexture) {
			m_movieTexture = new Texture2D (texture_w, texture_h, textureFormat_texture2D,false);
			if (!use_native) {
				_video_color_arrays = new Color32[texture_w * texture_h];
			}
		} else {
	
			// The buffer is rebuilt only when the size changes, so its length always matches the
			// texture for SetPixels32.
			if (texture_h != m_movieTexture.height || texture_w != m_movieTexture.width) {
				m_movieTexture.Resize (texture_w, texture_h);
	
				if (!use_native) {
					_video_color_arrays = new Color32[texture_w * texture_h];
				}
			}
		}
		changeTagretBool = true;
		if (null != m_movieTexture) {
			Debug.Log ("create texture ok");
			skip_first_frame_count = 1;
			create_texture_bool = true;
		} else {
			Debug.LogError ("create texture failed");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private  void update_texture()
	{
		Debug.Log("update_texture");
		// The array is pinned so that the native code can write into a fixed address; the handle
		// is freed straight after the call.
		GCHandle gch_color = GCHandle.Alloc (_video_color_arrays, GCHandleType.Pinned);//锁定托管内存的地址(因为GC会回收和移动内存地址)
		System.IntPtr colorsPtr = gch_color.AddrOfPinnedObject ();
		//讲色彩数组从底层复制到托管内存上,看此内存上是否有数据
		int ret = OS_Video_Update_buffer (colorsPtr);
		gch_color.Free();//释放内存给GC回收

		if (0 == ret) {
			// While the count is above 1, decoded frames are dropped and not uploaded; with 1 or
			// -1 every frame is uploaded.
			if(skip_first_frame_count > 1)
			{
				Debug.Log("skip_first_frame_count: " + skip_first_frame_count + " => " + (skip_first_frame_count - 1));
				skip_first_frame_count--;//for android first frame bug
				return ;
			}
			m_movieTexture.SetPixels32 (_video_color_arrays);
			m_movieTexture.Apply();
		} else if (2 == ret) {
			Debug.Log ("vide in loading");
		} else if (3 == ret) {
			Debug.Log ("vide loading failed");
		} else if (5 == ret) {
			Debug.Log ("vide playing failed");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private  bool get_video_size_for_texture()
	{
		int [] _size_array = new int[2];
		GCHandle gch_video_size = GCHandle.Alloc(_size_array,GCHandleType.Pinned);//锁定托管内存的地址(因为GC会回收和移动内存地址)
		System.IntPtr _pvideosize = gch_video_size.AddrOfPinnedObject();
		int ret = OS_Video_Get_Size(_pvideosize);
		gch_video_size.Free();//释放内存给GC回收

		bool texture_size_maybe_modified = false;
		// Only a return of 0 updates the size; for any other code the old size is kept and false
		// is returned, so no texture is created in that call.
		if (0 == ret)
		{
			texture_w = _size_array[0];
			texture_h = _size_array[1];
			
			Debug.Log ("new width: " + texture_w + " new height: " + texture_h);
			
			texture_size_maybe_modified = true;
		}
		else if (2 == ret)
		{
			Debug.Log("vide in loading");
		}
		
		return texture_size_maybe_modified;
	}
}
