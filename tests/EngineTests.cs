/*
 * Checks the AR engine in the ufo and video scenes: camera setup and projection, pause and quit,
 * the empty app-key dialog, which target the manager reports as visible, the data files copied for
 * targets, the matrix helpers, and how the ufo scene reacts to a known card. Tests load a scene,
 * step frames, tell the host which card the camera sees with See, and read objects back by their
 * hierarchy paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The AR engine, card tracking, and the card found in the app.</summary>
public class EngineTests : SceneTest
{
    static GameObject Child(string path, string name)
    {
        // Transform.FindChild also reaches inactive children, which GameObject.Find skips; this
        // lets tests get objects such as "video" and "yzm" while they are hidden, and null is
        // returned when the child is absent.
        Transform child = GameObject.Find(path).transform.FindChild(name);
        return child == null ? null : child.gameObject;
    }

    /// <summary>How much the projection stretches screen y against screen x (rotation aside).</summary>
    static float Aspect(Matrix4x4 p)
    {
        // Compares the lengths of the x and y parts of the first two rows. Unrotated, this is m11
        // / m00, e.g. 3.8889 / 2.1875 = 16/9 for a 1280x720 screen.
        return (float)(Math.Sqrt(p.m10 * p.m10 + p.m11 * p.m11) / Math.Sqrt(p.m00 * p.m00 + p.m01 * p.m01));
    }

    [Fact]
    public void UfoSceneRunsArUntilPausedAndQuit()
    {
        Host.LoadScene("ufo");
        Frames(3);

        Camera background = Find<Camera>("camera background");
        Assert.True(background.orthographic && background.enabled);
        Assert.NotNull(GameObject.Find("camera source 0"));
        Camera foreground = Find<Camera>("ZalraVikCamera/camera");
        Assert.False(foreground.orthographic);
        Assert.Equal(new Rect(0, 0, 1280, 720), foreground.pixelRect);
        // The AR projection from the 320x240 camera data (fx = fy = 350): m00 = 2 fx / 320, and m11
        // scaled so that the content keeps the 1280x720 screen's aspect.
        Matrix4x4 projection = foreground.projectionMatrix;
        Assert.Equal(2.1875f, projection.m00, 4);
        Assert.Equal(16f / 9f, projection.m11 / projection.m00, 4);

        // Pausing closes the plugin and resuming opens it again.
        Host.Pause(true);
        Assert.False(ZalraVikPlugin.zalravikIsOpen());
        Host.Pause(false);
        Assert.True(ZalraVikPlugin.zalravikIsOpen());
        Frames(1);

        // Escape requests quit, closes the plugin and removes the background camera in the next
        // frame.
        Host.Key(KeyCode.Escape);
        Frames(1);
        Assert.True(Host.QuitRequested);
        Assert.False(ZalraVikPlugin.zalravikIsOpen());
        Assert.Null(GameObject.Find("camera background"));
    }

    [Theory]
    [InlineData(720, 720, ScreenOrientation.LandscapeLeft)]
    [InlineData(720, 1280, ScreenOrientation.Portrait)]
    public void ProjectionKeepsTheScreenAspect(int width, int height, ScreenOrientation orientation)
    {
        // A 720x720 screen must give aspect 1, and a portrait 720x1280 screen 0.5625.
        Host.SetScreen(width, height, orientation);
        Host.LoadScene("ufo");
        Frames(2);
        Assert.Equal(width / (float)height, Aspect(Find<Camera>("ZalraVikCamera/camera").projectionMatrix), 4);
    }

    [Fact]
    public void EmptyAppKeyShowsItsDialogUntilOk()
    {
        Scenes.AppKey = "";
        Host.LoadScene("ufo");
        Frames(2);
        Assert.Contains("label 'AppKey and Secret cant be empty !'", string.Join("\n", Host.Gui));
        // With an empty key, AR never starts, so there is no background camera.
        Assert.Null(GameObject.Find("camera background"));

        // The GUI line ends in "(x,y,w,h)"; the invariant culture parses '.' decimals whatever the
        // machine's locale, and the click goes to the button's centre.
        Match ok = Regex.Match(Host.Gui.Last(line => line.StartsWith("button 'OK'")), @"\(([-\d.]+),([-\d.]+),([-\d.]+),([-\d.]+)\)");
        float[] r = Enumerable.Range(1, 4).Select(i => float.Parse(ok.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Host.Click(r[0] + r[2] / 2, r[1] + r[3] / 2);
        Frames(2);
        Assert.DoesNotContain(Host.Gui, line => line.StartsWith("window 'Error'"));
    }

    [Fact]
    public void SeenCardPlacesItsObjectAndShowsItsContent()
    {
        Host.LoadScene("video");
        Frames(3);
        ZalraVikEngine engine = Find<ZalraVikEngineMonoBehaviour>("ZalraVikCamera");
        ZalraVikTargetManager manager = Find<ZalraVikTargetManager>("ZalraVikCamera");
        GameObject content = GameObject.Find("ZalraVikCamera/modleTarget/localContent");
        GameObject video = Child("ZalraVikCamera/modleTarget/localContent", "video");
        Assert.False(video.activeSelf);
        engine.useCloudRecognition = true;

        See("card1");
        Frames(3);
        Assert.Same(Find<ZalraVikTarget>("ZalraVikCamera/modleTarget"), manager.GetVisibleTarget());
        Assert.True(video.activeSelf);
        // The card's fixed pose lies 300 units in front of the camera (right-handed -z).
        Assert.Equal(300f, content.transform.position.z, 3);
        // While a target is visible no cloud request is counted; the count rises only after the
        // card is lost.
        Assert.Equal(0, engine.cloudReco.count);

        See(null);
        Frames(3);
        Assert.Null(manager.GetVisibleTarget());
        Assert.True(engine.cloudReco.count > 0);
        // A loss shorter than half a second keeps the content shown.
        Assert.True(video.activeSelf);
        FramesUntil(() => !video.activeSelf);
    }

    [Fact]
    public void TargetLoadsOnlyWithItsDataFiles()
    {
        Host.LoadScene("video");
        ZalraVikTarget ghost = new GameObject("ghostTarget").AddComponent<ZalraVikTarget>();
        ghost.transform.SetParent(GameObject.Find("ZalraVikCamera").transform, false);
        ghost.NFTDataSetName = "cards";
        ghost.NFTDataName = "ghost";
        ghost.NFTPixelWidth = ghost.NFTPixelHeight = 100f;
        Frames(2);

        string cards = Path.Combine(Host.TemporaryCachePath, "ZalraVik", "cards");
        // The data files of card1 and card2 are copied into the temporary cache at start.
        foreach (string file in new[] { "card1.fset", "card1.fset3", "card1.iset", "card2.fset", "card2.fset3", "card2.iset" })
        {
            Assert.True(File.Exists(Path.Combine(cards, file)), file);
        }
        // No data exists for ghost, so seeing it never makes that target visible.
        Assert.False(File.Exists(Path.Combine(cards, "ghost.fset")));

        ZalraVikTargetManager manager = Find<ZalraVikTargetManager>("ZalraVikCamera");
        See("ghost");
        Frames(2);
        Assert.False(ghost.Visible);
        Assert.Null(manager.GetVisibleTarget());

        See("card2");
        Frames(2);
        // card2 belongs to webTarget.
        Assert.Same(Find<ZalraVikTarget>("ZalraVikCamera/webTarget"), manager.GetVisibleTarget());
    }

    [Fact]
    public void MatrixConversions()
    {
        float[] values = Enumerable.Range(1, 16).Select(i => (float)i).ToArray();
        Matrix4x4 m = MathFunctions.MatrixFromFloatArray(values);
        // Values 1 to 16 fill by column: value i lands at row (i-1)%4, column (i-1)/4, so m10 is
        // 2, m01 is 5 and the last column holds 13, 14, 15.
        Assert.Equal(new[] { 2f, 5f, 13f, 14f, 15f }, new[] { m.m10, m.m01, m.m03, m.m13, m.m23 });

        Matrix4x4 lh = MathFunctions.LHMatrixFromRHMatrix(m);
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                // The conversion negates exactly the entries where one of row and column is 2, so
                // m22 keeps its sign.
                Assert.Equal((row == 2) != (column == 2) ? -m[row, column] : m[row, column], lh[row, column]);
            }
        }

        Quaternion rotation = Quaternion.Euler(10f, 20f, 30f);
        Matrix4x4 trs = Matrix4x4.TRS(new Vector3(1f, 2f, 3f), rotation, Vector3.one);
        Assert.True(MathFunctions.PositionFromMatrix(trs) == new Vector3(1f, 2f, 3f));
        Quaternion back = MathFunctions.QuaternionFromMatrix(trs);
        // q and -q are the same rotation, so the check takes the absolute value of the dot
        // product, which is 1 for equal rotations.
        Assert.Equal(1f, Math.Abs(back.x * rotation.x + back.y * rotation.y + back.z * rotation.z + back.w * rotation.w), 4);
    }

    [Fact]
    public void KnownCardShowsItsGameUntilRescanAndUnknownShowsYzm()
    {
        Host.LoadScene("ufo");
        Frames(3);
        ZalraVikEngine engine = Find<ZalraVikEngineMonoBehaviour>("ZalraVikCamera");
        GameObject game = Child("ZalraVikCamera/modleTarget/ufoContent", "ufoGame");
        GameObject ray = GameObject.Find("Canvas/Ray");
        GameObject yzm = Child("Canvas", "yzm");
        engine.useCloudRecognition = true;

        // A known card shows the game, turns cloud recognition off and hides the scan line.
        See("card1");
        Frames(2);
        Assert.True(game.activeSelf);
        Assert.False(engine.useCloudRecognition);
        Assert.False(ray.activeSelf);
        Assert.False(yzm.activeSelf);

        // The rescan button turns cloud use back on, hides the game and shows the scan line.
        Find<Button>("Canvas/restsm").onClick.Invoke();
        Assert.True(engine.useCloudRecognition);
        Assert.False(game.activeSelf);
        Assert.True(ray.activeSelf);

        See(null);
        Frames(2);
        // With a stored TargetID other than the seen card, the scene shows yzm instead of the game
        // and still leaves scanning off.
        PlayerPrefs.SetString("TargetID", "other");
        See("card1");
        Frames(2);
        Assert.True(yzm.activeSelf);
        Assert.False(game.activeSelf);
        Assert.False(engine.useCloudRecognition);
        Assert.False(ray.activeSelf);
    }
}
