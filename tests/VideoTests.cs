/*
 * Drives the video scene by showing and hiding targets, then checks which player is visible, what
 * the native plugin reports as playing, which files land in the cache and persistent folders, and
 * how often the test server is asked for a clip. A player counts as showing only when its renderer
 * uses the play material and the native player reports playing at the same time. Waits use
 * FramesUntil rather than a fixed count because downloads and player start-up take a varying
 * number of frames.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LitJson;
using UnityEngine;
using Xunit;

public class VideoTests : SceneTest
{
    /// <summary>
    /// Reads the playing state straight from the native plugin, independent of any managed player
    /// object.
    /// </summary>
    [DllImport("ZalraVik_Unity", EntryPoint = "isPlaying")]
    private static extern bool NativeIsPlaying();

    private static int Count(TestServer server, string path)
    {
        return server.Requests.Count(r => r.path == path);
    }

    private static bool Shows(string path)
    {
        VideoPlayerMonoBehaviour player = Find<VideoPlayerMonoBehaviour>(path);
        return player.GetComponent<Renderer>().material == player.PlayMaterial && NativeIsPlaying();
    }

    [Fact]
    public void CardPlaysTheLocalClipAndADownloadedWebClip()
    {
        TestServer server = Server;
        server.Bytes("/web.mp4", Encoding.UTF8.GetBytes("web clip"));

        Host.LoadScene("video");
        Frames(2);
        // Loading the scene copies the bundled local clip into the temporary cache byte for byte,
        // before any target is seen.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Host.StreamingAssetsFolder, "local.mp4")), File.ReadAllBytes(Path.Combine(Host.TemporaryCachePath, "local.mp4")));
        Assert.False(NativeIsPlaying());
        See("card1");
        FramesUntil(() => GameObject.Find("ZalraVikCamera/modleTarget/localContent/video") != null && Shows("ZalraVikCamera/modleTarget/localContent/video"));
        See(null);
        // Losing the target destroys the video object, and native playback stops with it.
        FramesUntil(() => GameObject.Find("ZalraVikCamera/modleTarget/localContent/video") == null);
        Assert.False(NativeIsPlaying());

        See("card2");
        FramesUntil(() => GameObject.Find("ZalraVikCamera/webTarget/webContent/webVideo") != null && Shows("ZalraVikCamera/webTarget/webContent/webVideo"));
        // The downloaded clip is stored as <target>.mp4 under Video, and videolist.txt records the
        // target with the clip URL as its value, which is how a later run skips the download.
        Assert.Equal("web clip", File.ReadAllText(Path.Combine(Host.PersistentDataPath, "Video", "card2.mp4")));
        JSONNode list = JSONNode.LoadFromFile(Path.Combine(Host.PersistentDataPath, "Video", "videolist.txt"));
        Assert.Equal("card2", (string)list["hiarlist"][0]["key"]);
        Assert.Equal(Scenes.WebClip, (string)list["hiarlist"][0]["value"]);

        See(null);
        Host.LoadScene("video");
        Frames(2);
        See("card1");
        FramesUntil(() => GameObject.Find("ZalraVikCamera/modleTarget/localContent/video") != null && Shows("ZalraVikCamera/modleTarget/localContent/video"));
        See("card2");
        FramesUntil(() => GameObject.Find("ZalraVikCamera/webTarget/webContent/webVideo") != null && Shows("ZalraVikCamera/webTarget/webContent/webVideo"));
        // Showing card2 takes card1's video down, so only one clip plays at a time.
        FramesUntil(() => GameObject.Find("ZalraVikCamera/modleTarget/localContent/video") == null);
        Assert.True(Shows("ZalraVikCamera/webTarget/webContent/webVideo"));
        // After the scene reload, card2 plays from the saved file: the server has been asked for
        // the clip once in total.
        Assert.Equal(1, Count(server, "/web.mp4"));
    }

    [Fact]
    public void FailedDownloadShowsTheErrorImageAndRetriesWhenShownAgain()
    {
        TestServer server = Server;
        Scenes.WebClip = server.Url + "/missing.mp4";
        Host.LoadScene("video");
        Frames(2);
        Texture2D error = Resources.Load<Texture2D>("error");
        See("card2");
        FramesUntil(() => GameObject.Find("ZalraVikCamera/webTarget/webContent/webVideo") != null);
        Transform video = GameObject.Find("ZalraVikCamera/webTarget/webContent/webVideo").transform;
        // The scale is changed before the error image arrives, to show that fitting the image
        // replaces it.
        video.localScale = new Vector3(4f, 1f, 1f);
        FramesUntil(() => video.GetComponent<Renderer>().material.mainTexture == error);
        // The 200x100 error image fits the smaller of x and z: (200/100 * 1, 0, 1).
        Assert.Equal(new Vector3(2f, 0f, 1f), video.localScale);
        Assert.Equal(1, Count(server, "/missing.mp4"));
        // The error texture lands only on the web video's own material; the local video's shared
        // material is left alone.
        Assert.NotSame(error, GameObject.Find("ZalraVikCamera/modleTarget").transform.FindChild("localContent/video").GetComponent<Renderer>().sharedMaterial.mainTexture);

        See(null);
        FramesUntil(() => !video.gameObject.activeInHierarchy);
        // Hiding the target resets the scale to one, undoing the error fit.
        Assert.Equal(Vector3.one, video.localScale);
        See("card2");
        // A failed download is not remembered: showing the target again requests the clip a second
        // time.
        FramesUntil(() => Count(server, "/missing.mp4") == 2 && video.GetComponent<Renderer>().material.mainTexture == error);
        Assert.Equal(new Vector3(1f, 0f, 1f), video.localScale);
    }

    [Fact]
    public void AClosedPlayerOpensItsClipAgain()
    {
        Host.LoadScene("video");
        Frames(2);
        string clip = Path.Combine(Host.TemporaryCachePath, "local.mp4");
        VideoPlayerForAndroid player = new VideoPlayerForAndroid(GameObject.Find("ZalraVikCamera/modleTarget").transform.FindChild("localContent/video").GetComponent<VideoPlayer>());
        player.Open(clip);
        player.Play();
        FramesUntil(NativeIsPlaying);
        // Close must leave the player able to Open and Play the same clip again.
        player.Close();
        player.Open(clip);
        player.Play();
        FramesUntil(NativeIsPlaying);
        player.Close();
    }

    [Theory]
    [InlineData("local.mp4", 0)]
    [InlineData("HTTP://127.0.0.1/web.mp4", 1)]
    [InlineData(null, 2)]
    [InlineData("://clip.mp4", 2)]
    [InlineData("https://127.0.0.1/web.mp4", 2)]
    public void VideoTypeOfAPath(string path, int type)
    {
        // GetVideoType needs no player: a plain file name gives 0, an http URL gives 1 whatever
        // the scheme's case, and null, a scheme-less "://" path or https all give 2.
        Assert.Equal(type, new VideoPlayerForAndroid(null).GetVideoType(path));
    }
}
