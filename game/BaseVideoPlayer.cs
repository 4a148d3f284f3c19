using UnityEngine;

/// <summary>
/// Subclasses own the texture and loop flag; the base only stores them and classifies paths.
/// </summary>
public abstract class BaseVideoPlayer
{
	/// <summary>
	/// Unity Movie texture.
	/// </summary>
	protected Texture2D m_movieTexture;

	/// <summary>
	/// Whether play video in loop mode.
	/// </summary>
	protected bool m_loop;

	/// <summary>
	/// The game object which the video player component attached.
	/// </summary>
	protected VideoPlayer m_gameObject;

	protected BaseVideoPlayer(VideoPlayer player)
	{
		m_gameObject = player;
	}

	/// <summary>
	/// Gets the Unity movie texture.
	/// </summary>
	public Texture2D MovieTexture {
		get { return m_movieTexture; }
	}

	/// <summary>
	/// Gets or sets whether the movie should be looped.
	/// </summary>
	/// <value><c>true</c> if looping; otherwise, <c>false</c>.</value>
	public bool Loop {
		get { return m_loop; }
		set { m_loop = value; }
	}

	/// <summary>
	/// Play this video with the native player.
	/// </summary>
	/// <returns>The result of playing the video.</returns>
	public abstract int Play();

	/// <summary>
	/// Stop playing this video with the native player.
	/// </summary>
	public abstract int Stop();

	/// <summary>
	/// Pause this video.
	/// </summary>
	public abstract int Pause();

	/// <summary>
	/// Open the specified resource for playback.
	/// </summary>
	/// <param name="resource">Resource name.</param>
	public abstract int Open (string resource);

	/// <summary>
	/// Close the current video (free related resources).
	/// </summary>
	public abstract int Close();

	/// <summary>
	/// Updates the Unity movie texture.
	/// </summary>
	/// <returns>If the texture has been updated.</returns>
	public abstract int UpdateTexture();

	/// <summary>
	/// The per-frame callback function.
	/// </summary>
	public virtual void FixedUpdate() { }

	/// <summary>
	/// Gets the type of the video.
	/// </summary>
	/// <returns>0 for a file, 1 for http, 2 for an invalid path.</returns>
	/// <param name="path">Video path.</param>
	public int GetVideoType(string path)
	{
		// Logs the raw path before any check, including null.
		LogUtil.Log ("getVideoType------------" + path, null);
		// Null and "" are rejected first, so the prefix checks below never see a null path.
		if (string.IsNullOrEmpty(path)) {
			return 2;
		} else if (path.StartsWith("http://", System.StringComparison.CurrentCultureIgnoreCase)) {
			return 1;
		}
		bool isFile = !path.Contains ("://");
		if (isFile) {
			return 0;
		}
		return 2;
	}

	/// <summary>
	/// Copy the video file to platform specified directory with new path.
	/// </summary>
	/// <param name="path">Original path.</param>
	public virtual void CopyVideoFileToPlatform(string path)
	{
	}

	/// <summary>
	/// Whether text id binding to this player.
	/// </summary>
	/// <returns><c>true</c> need bind text id to player, <c>false</c> otherwise</returns>
	public virtual bool IsNeedBindingTextureId()
	{
		// Players that need a texture id bound override this to return true.
		return false;
	}

	public virtual int prepare()
	{
		return 0;
	}

	public virtual int prepareAsync()
	{
		return 0;
	}
}
