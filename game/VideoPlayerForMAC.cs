/*
 * Plays video through a native library driven by text commands, and copies each decoded frame into
 * a Unity Texture2D. Open binds the one native player to this instance through the static
 * last_video_player, closing the previous instance's video. UpdateTexture asks for the video size
 * on each call until the size is known, and then create_texture builds the texture and sets
 * changeTagretBool. After that, each call copies a frame through update_texture. The renderer
 * stays hidden until ten UpdateTexture calls after the first frame. The static fields are shared
 * by every instance.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;


public class VideoPlayerForMAC : BaseVideoPlayer
{

    [DllImport("ZalraVikVideoPlayer", EntryPoint = "OS_Video_Open", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    static extern bool OSX_Video_Open(System.String path);

    [DllImport("ZalraVikVideoPlayer", EntryPoint = "OS_Video_CMD", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    static extern bool OSX_Video_CMD(System.String cmd);


    [DllImport("ZalraVikVideoPlayer", EntryPoint = "OS_Video_Update")]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool OSX_Video_Update(int textureID);

    [DllImport("ZalraVikVideoPlayer", EntryPoint = "OS_Video_Update_buffer")]
    [return: MarshalAs(UnmanagedType.I4)]
    static extern int OSX_Video_Update_buffer(IntPtr colors32);


    [DllImport("ZalraVikVideoPlayer", EntryPoint = "OS_Video_Get_Size")]
    [return: MarshalAs(UnmanagedType.I4)]
    static extern int OSX_Video_Get_Size(IntPtr info);


    /// <summary>
    /// Nothing shown sets this to true, so the ARGB32 path with a managed pixel buffer is the one
    /// taken.
    /// </summary>
    bool use_native = false;

    /// <summary>
    /// Pixel buffer that the native side fills. It holds texture_w * texture_h entries, which is
    /// the length SetPixels32 requires.
    /// </summary>
    Color32[] _video_color_arrays;

    int texture_w;
    int texture_h;

    int nativeTextureID = 0;
    int last_nativeTextureID = 0;


    int _video_frame_check_cnt = 0;

    /// <summary>
    /// Set to 1 when the texture is created and to -1 once the renderer is shown. update_texture
    /// drops frames while it is above 1.
    /// </summary>
    int skip_first_frame_count = 0;

    bool create_texture_bool = false;

    bool is_video_opened = false;

    static VideoPlayerForMAC last_video_player;

    private bool m_isFirstOpenForMac = true;
    private bool m_is_mainTexture = false;

    private int SkipNum;

    /// <summary>
    /// Static, so a texture built by one instance counts for all of them until Open switches to
    /// another instance and clears it.
    /// </summary>
    private static bool changeTagretBool;

    public VideoPlayerForMAC(VideoPlayer player) : base(player) { }

    static VideoPlayerForMAC()
    {
        last_video_player = null;
        changeTagretBool = false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int Play()
    {
        int Echo = 0;
        // No texture exists yet, so the renderer is hidden and 1 is returned without resuming
        // playback.
        if (!changeTagretBool)
        {
            this.m_gameObject.GetComponent<UnityEngine.Renderer>().enabled = false;
            Echo = 1;
            return Echo;
        }
        // Set by UpdateTexture on the first displayed frame. The movie texture goes onto the
        // material while the renderer stays hidden.
        if (m_is_mainTexture)
        {
            this.m_gameObject.GetComponent<UnityEngine.Renderer>().enabled = false;
            this.m_gameObject.PlayMaterial.mainTexture = this.m_movieTexture;
            m_is_mainTexture = false;
        }
        OSX_Video_CMD("resume");
        return Echo;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int Stop()
    {
        OSX_Video_CMD("close");
        is_video_opened = false;
        return 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int Pause()
    {
        OSX_Video_CMD("pause");
        return 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int Open(string resource)
    {
        int Echo = 0;
        // The first instance to open becomes the owner. A different instance opening later closes
        // the shared video and forces its texture to be set up again.
        if (last_video_player == null)
        {
            last_video_player = this;
        }
        if (last_video_player != this)
        {
            OSX_Video_CMD("close");
            is_video_opened = false;
            changeTagretBool = false;
            last_video_player = this;
        }
        // An open video is not reopened. The loop setting is only sent after a new open succeeds.
        if (is_video_opened)
        {
            return Echo;
        }
        // A failed open returns 1 and leaves is_video_opened false, so the next call tries again.
        if (!OSX_Video_Open(resource))
        {
            UnityEngine.Debug.Log("open action failed");
            Echo = 1;
            return Echo;
        }
        is_video_opened = true;
        if (m_loop)
        {
            OSX_Video_CMD("loop");
        }
        else
        {
            OSX_Video_CMD("noloop");
        }
        return Echo;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int Close()
    {
        OSX_Video_CMD("close");
        is_video_opened = false;
        return 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override int UpdateTexture()
    {
        int Echo = 0;
        if (!changeTagretBool)
        {
            // The size is polled on every call until the native side reports it. While loading,
            // nothing else happens in this branch.
            if (get_video_size_for_texture())
            {
                create_texture();
            }
        }
        if (changeTagretBool)
        {
            update_texture();
            // Trace for the first frame: create_texture leaves the count at 1, so this clears
            // create_texture_bool. The block below then calls Play and starts SkipNum at 1.
            if (this.create_texture_bool && skip_first_frame_count == 1)
            {
                this.create_texture_bool = false;
            }
        }
        if (!this.create_texture_bool)
        {
            if (m_isFirstOpenForMac)
            {
                this.m_is_mainTexture = true;
                Play();
                m_isFirstOpenForMac = false;
                SkipNum = 0;
            }
            this.SkipNum++;
            // The tenth call shows the renderer. Setting the count to -1 and create_texture_bool
            // to true stops this counter from running again.
            if (this.SkipNum == 10)
            {
                this.m_gameObject.GetComponent<UnityEngine.Renderer>().enabled = true;
                m_isFirstOpenForMac = true;
                this.skip_first_frame_count = -1;
                this.create_texture_bool = true;
            }
        }
        return Echo;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void create_texture()
    {
        TextureFormat e_textureFormat;

        if (use_native)
        {
            e_textureFormat = TextureFormat.RGBA32;
        }
        else
        {
            e_textureFormat = TextureFormat.ARGB32;
        }

        // An existing texture of the same size is reused as it is, together with its buffer. A
        // size change resizes the texture and reallocates the buffer to match.
        if (this.m_movieTexture == null)
        {
            this.m_movieTexture = new Texture2D(texture_w, texture_h, e_textureFormat, false);
            if (!use_native)
            {
                _video_color_arrays = new Color32[texture_w * texture_h];
            }
        }
        else if (texture_w != this.m_movieTexture.width || texture_h != this.m_movieTexture.height)
        {
            m_movieTexture.Resize(texture_w, texture_h);
            if (!use_native)
            {
                _video_color_arrays = new Color32[texture_w * texture_h];
            }
        }

        changeTagretBool = true;

        if (this.m_movieTexture == null)
        {
            UnityEngine.Debug.LogError("create texture failed");
            return;
        }

        UnityEngine.Debug.Log("create texture ok");

        skip_first_frame_count = 1;

        create_texture_bool = true;

    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void update_texture()
    {
        UnityEngine.Debug.Log("update_texture");

        IntPtr ptr;
        System.Runtime.InteropServices.GCHandle handle;

        // The array is pinned only for the native call, which writes into its address. It is freed
        // right after, so the array can move again.
        handle = GCHandle.Alloc(_video_color_arrays, GCHandleType.Pinned);
        ptr = handle.AddrOfPinnedObject();
        int ret = OSX_Video_Update_buffer(ptr);
        handle.Free();

        // Code 0 means a frame was written. Codes 2, 3 and 5 are only logged, and any other code
        // is ignored, which leaves the texture unchanged.
        if (ret == 0)
        {
            // Frames are dropped while the count is above 1. For example, a count of 3 drops two
            // frames and copies the third.
            if (skip_first_frame_count > 1)
            {
                UnityEngine.Debug.Log("skip_first_frame_count: " + skip_first_frame_count + " => " + (skip_first_frame_count - 1));

                skip_first_frame_count--;
                return;
            }

            m_movieTexture.SetPixels32(_video_color_arrays);
            m_movieTexture.Apply();
        }
        else if (ret == 2)
        {
            UnityEngine.Debug.Log("vide in loading");
        }
        else if (ret == 3)
        {
            UnityEngine.Debug.Log("vide loading failed");
        }
        else if (ret == 5)
        {
            UnityEngine.Debug.Log("vide playing failed");
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    bool get_video_size_for_texture()
    {
        bool ret = false;
        int[] texture_sizes;
        GCHandle gch;
        IntPtr ptr;
        int gws_ret;

        // Two slots for the native side to fill: width goes in index 0 and height in index 1, and
        // they are read only when the call returns 0.
        texture_sizes = new int[2];

        gch = GCHandle.Alloc(texture_sizes, GCHandleType.Pinned);
        ptr = gch.AddrOfPinnedObject();
        gws_ret = OSX_Video_Get_Size(ptr);
        gch.Free();

        if (gws_ret == 0)
        {
            texture_w = texture_sizes[0];
            texture_h = texture_sizes[1];

            UnityEngine.Debug.Log("new width: " + texture_w + " new height: " + texture_h);

            ret = true;
        }
        else if (gws_ret == 2)
        {
            UnityEngine.Debug.Log("vide in loading");
        }

        // False while loading or on any other code, so UpdateTexture retries on its next call.
        return ret;
    }

}
