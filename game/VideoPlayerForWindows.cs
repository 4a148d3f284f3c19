/*
 * Wraps the manager's shared DSVideoPlayer as a Windows video backend; construction takes that
 * player plus an ID for this instance, and finalization releases the player. Open claims the
 * player by writing this ID into it, loads the resource, and sizes a texture and pixel buffer to
 * the video. It then fills them black and binds the texture to the play material, flipped.
 * UpdateTexture copies each decoded frame into the buffer and uploads it. Close clears the
 * texture, buffer and size, so a later Open rebuilds them.
 */
using System;
using UnityEngine;
using ZALRAVIK.SDK.Util;

/// <summary>
/// Windows平台视频播放器
/// </summary>
public class VideoPlayerForWindows : BaseVideoPlayer
{
    /// <summary>
    /// The manager's shared player; every public method returns 1 and does nothing while it is
    /// null.
    /// </summary>
    private DSVideoPlayer player;
    /// <summary>
    /// Holds width times height pixels: GetFrame writes into it and UpdateTexture uploads it. It
    /// stays null until Open.
    /// </summary>
    private Color32[] m_frameData = null;
    private int m_videoWidth = 0;
    private int m_videoHeight = 0;
    /// <summary>
    /// This instance writes this ID into the shared player's CurrentID to mark itself as the
    /// current user.
    /// </summary>
    private int m_videoPlayerId;

    private delegate void DelegateOnPrepared(int msg);

    public VideoPlayerForWindows(VideoPlayer player) : base(player)
    {
        this.player = ZalraVikVpManager.Instance.CreateSingleDSVideoPlayer();
        m_videoPlayerId = ZalraVikVpManager.Instance.CreateVideoPlayerID();
    }

    ~VideoPlayerForWindows()
    {
        ZalraVikVpManager.Instance.ReleaseSingleDSVideoPlayer();
    }

    public override int Play()
    {
        if (player != null)
        {
            player.Play();

            return 0;
        }
        return 1;
    }

    public override int Stop()
    {
        if (player != null)
        {
            player.Stop();
            return 0;
        }
        return 1;
    }

    public override int Pause()
    {
        if (player != null)
        {
            player.Pause();
            return 0;
        }
        return 1;
    }

    public override int Open(string resource)
    {
        if (player == null)
        {
            return 1;
        }

        // If this instance already holds the player, Open returns 1 without reloading.
        if (player.CurrentID == m_videoPlayerId)
        {
            return 1;
        }

        player.CurrentID = m_videoPlayerId;
        player.Open(resource);
        player.Loop(m_loop);
        player.GetDimension(ref m_videoWidth, ref m_videoHeight);

        // A non-positive dimension returns 1 before any texture or buffer is made.
        if (m_videoWidth <= 0 || m_videoHeight <= 0)
        {
            return 1;
        }

        // The texture and buffer are only made when null, so they keep their first size until
        // Close clears them.
        if (m_movieTexture == null)
        {
            m_movieTexture = new Texture2D(m_videoWidth, m_videoHeight, TextureFormat.ARGB32, false);
        }

        if (null == m_frameData)
        {
            m_frameData = new Color32[m_videoWidth * m_videoHeight];
        }

        m_movieTexture.hideFlags = HideFlags.HideAndDontSave;
        m_movieTexture.filterMode = FilterMode.Bilinear;
        m_movieTexture.wrapMode = TextureWrapMode.Clamp;
        m_movieTexture.anisoLevel = 1;

        Color32 colorBlack = new Color32(0, 0, 0, 255);
        int k = 0;
        while (k < m_frameData.Length)
        {
            m_frameData[k] = colorBlack;
            k++;
        }

        m_movieTexture.SetPixels32(m_frameData);
        m_movieTexture.Apply();
        m_gameObject.PlayMaterial.mainTexture = m_movieTexture;

        // A scale of -1 with an offset of 1 maps u to 1-u, so u=0.25 samples 0.75; this flips the
        // image on both axes.
        m_gameObject.PlayMaterial.SetTextureScale("_MainTex", new Vector2(-1f, -1f));
        m_gameObject.PlayMaterial.SetTextureOffset("_MainTex", new Vector2(1f, 1f));
        return 0;
    }

    public override int Close()
    {
        if (player != null)
        {
            player.Close();
            m_movieTexture = null;
            m_frameData = null;
            m_videoWidth = 0;
            m_videoHeight = 0;
            return 0;
        }

        return 1;
    }

    public override int UpdateTexture()
    {
        if (player == null)
        {
            return 1;
        }

        // A negative result from GetFrame leaves the texture unchanged.
        if (player.GetFrame(m_frameData) < 0)
        {
            return 1;
        }

        this.m_movieTexture.SetPixels32(this.m_frameData);
        this.m_movieTexture.Apply();
        return 0;
    }

    /// <summary>
    /// Pauses playback and blanks the buffer but does not upload it to the texture.
    /// </summary>
    private void OnPrepared(int msg)
    {
        player.Pause();

        if (this.m_frameData != null)
        {
            int n = 0;
            while (n < m_frameData.Length)
            {
                m_frameData[n] = Color.black;
                n++;
            }
        }
    }
}
