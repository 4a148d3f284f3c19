/*
 * Plays the example's game scenes end to end: the mode chosen from the unityPlay environment
 * variable, game settings fetched from the server named by hostUrl, the UFO shooting game, the
 * target game, the character model scene, the host buttons and the loading scene. GameData is
 * static and the console is shared, so the constructor resets every GameData field to fixed
 * defaults and sends Console.Out to a synchronized log, and Dispose puts the console back. Helpers
 * find enemies and bullets, fire by clicks, aim by drags and press GUI buttons. Distances checked
 * below imply 0.02 s a frame, so frame counts stand for times: 100 frames are 2 s.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game app through the example's scenes. The game's settings start from their
/// defaults, and the log is kept.
/// </summary>
public class GameTests : SceneTest, IDisposable
{
    /// <summary>
    /// The settings request goes to this path on the server named by hostUrl.
    /// </summary>
    const string SettingsPath = "/braroto/app/gamer/queryGameData.json";
    /// <summary>
    /// Every value is a quoted string, and each differs from the defaults set in the constructor,
    /// so each applied key shows.
    /// </summary>
    const string Settings = "{\"bullentSpeed\":\"30\",\"maxb_count\":\"15\",\"maxEnemyCount\":\"8\",\"levelCount\":\"2\",\"levelScore\":\"3\","
        + "\"UFOspeed1\":\"4\",\"UFOspeed2\":\"6\",\"UFOspeed3\":\"7\",\"creatEnemyTime1\":\"2\",\"creatEnemyTime2\":\"4\",\"creatEnemyTime3\":\"3\"}";

    readonly TestServer server;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter synced;
    /// <summary>
    /// Taken before the constructor redirects the console, so Dispose can restore the real output.
    /// </summary>
    readonly TextWriter stdout = Console.Out;

    public GameTests()
    {
        server = Server;
        GameData.bullentSpeed = 20;
        GameData.maxb_count = 20;
        GameData.maxEnemyCount = 20;
        GameData.levelCount = 3;
        GameData.levelScore = 5;
        // Three speeds and three spawn times, one for each of the default three levels.
        GameData.UFOspeed = new float[] { 2f, 3f, 5f };
        GameData.creatEnemyTime = new float[] { 3f, 5f, 1f };
        GameData.win = GameData.fail = GameData.NextLevel = false;
        GameData.manageObj = null;
        GameData.ClearData();
        synced = TextWriter.Synchronized(log);
        Console.SetOut(synced);
    }

    void IDisposable.Dispose()
    {
        // The console is restored before the rest of the teardown runs.
        Console.SetOut(stdout);
        Dispose();
    }

    string Log()
    {
        // Read under a lock on the synchronized writer, so a read does not overlap a write.
        lock (synced)
        {
            return log.ToString();
        }
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Vectors count as equal within 0.001 units.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    static GameObject Child(string path)
    {
        // GameObject.Find skips inactive objects, so null means an object is missing or hidden.
        return GameObject.Find(path);
    }

    // ---- mode from the host ----

    [Theory]
    [InlineData(null)]
    [InlineData("0")]
    public void ScanModeMovesTheScanLineAndShowsRescan(string unityPlay)
    {
        // null clears the variable; both unset and "0" must give scan mode.
        Environment.SetEnvironmentVariable("unityPlay", unityPlay);
        Host.LoadScene("ufo");
        Frames(2);
        GameObject ray = Child("Canvas/Ray");
        float y = ray.transform.position.y;
        Frames(1);
        Assert.True(ray.transform.position.y < y);
        Assert.True(Child("Canvas/restsm").activeSelf);
        Assert.False(Find<BraroTo>("BraroTo").modeleui.activeSelf);
        Assert.False(Find<BraroTo>("BraroTo").proText.gameObject.activeSelf);

        // The line slides down to y 0 and starts again at the top.
        float lowest = float.MaxValue, highest = float.MinValue;
        // 60 frames (1.2 s) are enough for the line to reach the bottom and wrap, so its lowest
        // point is near 0 and its highest near 300.
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            lowest = Math.Min(lowest, ray.transform.position.y);
            highest = Math.Max(highest, ray.transform.position.y);
        }
        Assert.InRange(lowest, 0f, 10f);
        Assert.InRange(highest, 290f, 300f);
    }

    [Fact]
    public void ModelModeShowsProgressThenTheModelAndItsUI()
    {
        ManualResetEventSlim answer = new ManualResetEventSlim();
        // The route blocks until answer is set (at most 10 s), so the scene can be checked in
        // mid-load.
        server.Routes["/bundles/model.unity3d"] = _ =>
        {
            answer.Wait(10000);
            return (200, Encoding.UTF8.GetBytes("assets/models/character.prefab\n"));
        };
        Environment.SetEnvironmentVariable("unityPlay", server.Url + "/bundles/model.unity3d");
        Host.LoadScene("ufo");
        Frames(3);
        // During the load only the progress text shows, a number followed by a percent sign, and
        // none of the scan or model UI exists.
        Assert.Matches("^正在加载\\d+%$", Find<Text>("Canvas/proText").text);
        Assert.Null(Child("Canvas/Ray"));
        Assert.Null(Child("Canvas/restsm"));
        Assert.Null(Child("Canvas/modelUI"));

        answer.Set();
        // Once the bundle answers, the model appears; a frame later its UI replaces the progress
        // text.
        FramesUntil(() => Child("character(Clone)") != null);
        Frames(1);
        Assert.True(Child("Canvas/modelUI").activeSelf);
        Assert.Null(Child("Canvas/proText"));
    }

    [Fact]
    public void ModelModeShowsAFailedLoadWithoutTheModelUI()
    {
        // No route serves this path, so the load fails; the failure text stays shown and no model
        // UI is made.
        Environment.SetEnvironmentVariable("unityPlay", server.Url + "/bundles/missing.unity3d");
        Host.LoadScene("ufo");
        Text proText = Find<BraroTo>("BraroTo").proText;
        FramesUntil(() => proText.text == "加载失败");
        Frames(2);
        Assert.Null(Child("Canvas/modelUI"));
        Assert.True(proText.gameObject.activeSelf);
        Assert.Equal("加载失败", proText.text);
    }

    // ---- game settings ----

    [Fact]
    public void SettingsFromTheGameServerReplaceTheDefaults()
    {
        // UFOspeed1 4.5 and creatEnemyTime1 1.5 show that speeds and times accept decimals.
        server.Text(SettingsPath, Settings.Replace("\"UFOspeed1\":\"4\"", "\"UFOspeed1\":\"4.5\"").Replace("\"creatEnemyTime1\":\"2\"", "\"creatEnemyTime1\":\"1.5\""));
        Environment.SetEnvironmentVariable("hostUrl", server.Url);
        Host.LoadScene("ufo");
        // bullentSpeed is the first key parsed, so its change marks the answer's arrival.
        FramesUntil(() => GameData.bullentSpeed == 30);
        Assert.Equal(new[] { 15, 8, 2, 3 }, new[] { GameData.maxb_count, GameData.maxEnemyCount, GameData.levelCount, GameData.levelScore });
        Assert.Equal(new float[] { 4.5f, 6, 7 }, GameData.UFOspeed);
        Assert.Equal(new float[] { 1.5f, 4, 3 }, GameData.creatEnemyTime);
        // The settings request is sent with the body "url=UFO_Game".
        Assert.Contains(server.Requests, r => r.path == SettingsPath && r.body == "url=UFO_Game");
    }

    /// <summary>
    /// The parser splits the text at braces and commas, then each pair at its colon, and takes the
    /// text between the quotes; the values are parsed one key after another (counts as integers,
    /// speeds and times as numbers), so a bad value keeps the defaults from that key on.
    /// </summary>
    [Theory]
    [InlineData("hostUrl unset", 0)]
    [InlineData("error status", 0)]
    [InlineData("unquoted number", 0)]
    [InlineData("missing levelScore", 1)]
    [InlineData("spaces, newlines and an unknown key", 3)]
    [InlineData("repeated key", 3)]
    public void SettingsParserTakesQuotedIntegersKeyByKey(string answer, int applied)
    {
        // Expected counts: unset or error keeps everything; an unquoted 30 fails at the first key;
        // removing levelScore keeps it and all later keys; a repeated levelScore of 9 does not
        // replace the first 3; whitespace and an unknown key change nothing.
        switch (answer)
        {
            case "hostUrl unset":
                break;
            case "error status":
                server.Text(SettingsPath, Settings, 500);
                break;
            case "unquoted number":
                server.Text(SettingsPath, Settings.Replace("\"30\"", "30"));
                break;
            case "missing levelScore":
                server.Text(SettingsPath, Settings.Replace("\"levelScore\":\"3\",", ""));
                break;
            case "repeated key":
                server.Text(SettingsPath, Settings.Replace("}", ",\"levelScore\":\"9\"}"));
                break;
            default:
                server.Text(SettingsPath, Settings.Replace("{", "{\n  \"extra\": \"x\",").Replace(",", ",\n  ").Replace(":", ": ").Replace("}", "\n}\n"));
                break;
        }
        if (answer != "hostUrl unset")
        {
            Environment.SetEnvironmentVariable("hostUrl", server.Url);
        }
        Host.LoadScene("ufo");
        // Waits for either the receipt line or the error line in the log.
        FramesUntil(() => Log().Contains("接收：") || Log().Contains("错误:"));
        // applied counts groups: 1 means the four counts, 2 adds levelScore, and 3 adds the speeds
        // and spawn times.
        Assert.Equal(applied >= 1 ? new[] { 30, 15, 8, 2 } : new[] { 20, 20, 20, 3 },
            new[] { GameData.bullentSpeed, GameData.maxb_count, GameData.maxEnemyCount, GameData.levelCount });
        Assert.Equal(applied >= 2 ? 3 : 5, GameData.levelScore);
        Assert.Equal(applied >= 3 ? new float[] { 4, 6, 7 } : new float[] { 2, 3, 5 }, GameData.UFOspeed);
        Assert.Equal(applied >= 3 ? new float[] { 2, 4, 3 } : new float[] { 3, 5, 1 }, GameData.creatEnemyTime);
    }

    // ---- UFO game ----

    static GameObject StartUfoGame()
    {
        Host.LoadScene("ufo");
        Frames(2);
        See("card1");
        // Seeing card1 starts the game, and manageObj is set once it runs.
        FramesUntil(() => GameData.manageObj != null);
        Frames(1);
        return GameData.manageObj;
    }

    static List<GameObject> Enemies(GameObject game)
    {
        List<GameObject> enemies = new List<GameObject>();
        for (int i = 0; i < game.transform.childCount; i++)
        {
            GameObject child = game.transform.GetChild(i).gameObject;
            // Only direct children tagged Enemy count; bullets sit under the muzzle.
            if (child.tag == "Enemy")
            {
                enemies.Add(child);
            }
        }
        return enemies;
    }

    static Transform Muzzle(GameObject game)
    {
        return game.transform.FindChild("Gun/launcher_head/muzzle");
    }

    /// <summary>Fires at a corner, where the ray meets nothing, and gives the new bullet.</summary>
    static GameObject Fire(GameObject game)
    {
        // A new bullet is added as the muzzle's last child, so the old child count is its index.
        int bullets = Muzzle(game).childCount;
        Host.Click(5, 5);
        Frames(1);
        Assert.Equal(bullets + 1, Muzzle(game).childCount);
        return Muzzle(game).GetChild(bullets).gameObject;
    }

    /// <summary>Fires, then puts a flying enemy where the bullet is: the game's collision does the rest.</summary>
    static void Hit(GameObject game)
    {
        FramesUntil(() => Enemies(game).Count > 0);
        GameObject enemy = Enemies(game)[0];
        GameObject bullet = Fire(game);
        enemy.transform.position = bullet.transform.position;
        Frames(1);
    }

    static string Info()
    {
        return GameObjManger.informationtext.GetComponent<Text>().text;
    }

    [Fact]
    public void UfoGameSpawnsFiresScoresExplodesAndAdvances()
    {
        // With a level score of 1, one hit ends the level.
        GameData.levelScore = 1;
        GameObject game = StartUfoGame();
        GameObject enemy = Assert.Single(Enemies(game));
        Assert.Equal("UFOenemy_1", enemy.name);
        // Level 1 uses UFOspeed[0], the default 2.
        Assert.Equal(2f, enemy.GetComponent<UFOEnemyMove>().UFOspeed);
        float distance = Vector3.Distance(enemy.transform.position, game.transform.position);
        Frames(10);
        // 10 frames at speed 2 bring the enemy 0.4 closer, i.e. 0.02 s a frame.
        Assert.Equal(distance - 0.4f, Vector3.Distance(enemy.transform.position, game.transform.position), 3);

        GameObject bullet = Fire(game);
        Assert.Equal(1, GameData.b_count);
        Assert.Equal(20f, bullet.GetComponent<BullentManage>().bullentSpeed);
        Vector3 start = bullet.transform.position;
        Frames(1);
        // Speed 20 for one frame of 0.02 s moves the bullet 0.4.
        Assert.Equal(0.4f, Vector3.Distance(start, bullet.transform.position), 3);

        // Placing the enemy on the bullet lets the game's own collision count the hit.
        enemy.transform.position = bullet.transform.position;
        Frames(1);
        Assert.Equal(1, GameData.score);
        Assert.Null(Child("UFOenemy_1"));
        // The hit removes the enemy and the bullet, leaves an explosion and shows the level-passed
        // text.
        Assert.Equal(0, Muzzle(game).childCount);
        GameObject explosion = Child("explosion(Clone)");
        Assert.NotNull(explosion);
        Assert.Equal("本关通过，即将进入下一关", Info());

        // The explosion and NL's wait both last 2 s.
        Frames(95);
        // At 95 frames (1.9 s) both are still under way; at 105 frames (2.1 s) the level is 2 and
        // the explosion gone.
        Assert.Equal(1, GameData.level);
        Assert.NotNull(Child("explosion(Clone)"));
        Frames(10);
        Assert.Equal(2, GameData.level);
        Assert.Null(Child("explosion(Clone)"));
        // The info line now reads level 2, score 0 and 20 bullets, so score and shots restart per
        // level.
        Assert.Equal("关卡：2得分：0子弹数：20", Info());
        FramesUntil(() => Enemies(game).Count > 0);
        Assert.Equal("UFOenemy_2", Enemies(game)[0].name);
        // Level 2 uses UFOspeed[1], the default 3.
        Assert.Equal(3f, Enemies(game)[0].GetComponent<UFOEnemyMove>().UFOspeed);
    }

    [Fact]
    public void UfoTapOffAUfoFiresABulletThatMeetsItInFlight()
    {
        GameObject game = StartUfoGame();
        // A tap that misses every UFO fires a bullet that can still meet one; up to 300 frames are
        // allowed for the hit.
        Host.Click(100, 100);
        FramesUntil(() => GameData.score == 1, 300);
        Assert.Equal(1, GameData.b_count);
    }

    [Fact]
    public void UfoLevelsEndAtLevelCountWithAWin()
    {
        GameData.levelScore = 1;
        GameData.maxEnemyCount = 4;
        // Enemies come every 0.1 s up to 4, so 50 frames (1 s) fill the cap.
        GameData.creatEnemyTime = new float[] { 0.1f, 0.1f, 0.1f };
        GameObject game = StartUfoGame();
        Frames(50);
        Assert.Equal(4, Enemies(game).Count);

        // A second hit during NL's wait starts no second level change.
        Hit(game);
        Hit(game);
        // 105 frames outlast the 2 s wait; the second hit above still gives only one level more.
        Frames(105);
        Assert.Equal(2, GameData.level);
        Hit(game);
        Frames(105);
        Assert.Equal(3, GameData.level);
        Assert.False(GameData.win);
        // The default levelCount is 3, so the hit on level 3 wins the game.
        Hit(game);
        Assert.True(GameData.win);
        Assert.Equal("恭喜你通关全部关卡，点击重玩", Info());
        // After a win or a fail the info text's button is enabled for a replay.
        Assert.True(GameObjManger.informationtext.GetComponent<Button>().enabled);

        // After the win, clicks fire nothing.
        Host.Click(5, 5);
        Frames(1);
        Assert.Equal(1, GameData.b_count);
        Assert.Equal(0, Muzzle(game).childCount);
        Frames(105);
        Assert.Equal(3, GameData.level);
    }

    [Fact]
    public void UfoShotsAreCountedAndTheShotAfterTheLastFails()
    {
        GameObject game = StartUfoGame();
        GameObject enemy = Assert.Single(Enemies(game));

        // A click whose ray meets an enemy counts a shot but fires no bullet.
        Ray ray = GameObjManger.camera.GetComponent<Camera>().ScreenPointToRay(new Vector3(300, Screen.height - 200, 0));
        enemy.transform.position = ray.GetPoint(30);
        Host.Click(300, 200);
        Frames(1);
        Assert.Equal(1, GameData.b_count);
        Assert.Equal(0, Muzzle(game).childCount);
        Assert.Equal("关卡：1得分：0子弹数：19", Info());

        // Shots 2 to 20 use up the default 20, leaving 0 and the button still disabled.
        for (int i = 2; i <= 20; i++)
        {
            Fire(game);
        }
        Assert.Equal("关卡：1得分：0子弹数：0", Info());
        Assert.False(GameObjManger.informationtext.GetComponent<Button>().enabled);

        // The 21st click fails the game: the count stays 20, no bullet is added, and the fail text
        // turns the button on.
        Host.Click(5, 5);
        Frames(1);
        Assert.True(GameData.fail);
        Assert.Equal(20, GameData.b_count);
        Assert.Equal(19, Muzzle(game).childCount);
        Assert.Equal("很遗憾闯关失败，点击重玩", Info());
        Assert.True(GameObjManger.informationtext.GetComponent<Button>().enabled);
        // After the fail, clicks fire nothing more.
        Host.Click(5, 5);
        Frames(1);
        Assert.Equal(19, Muzzle(game).childCount);

        // The replay click hides the info text and clears it.
        GameObjManger.informationtext.GetComponent<Button>().onClick.Invoke();
        Assert.False(GameObjManger.informationtext.activeSelf);
        Assert.Equal("", Info());
    }

    [Fact]
    public void UfoDragsTurnTheTurretAndTiltTheBarrel()
    {
        GameObject game = StartUfoGame();
        Transform head = game.transform.FindChild("Gun/launcher_head");
        // Turret facing and barrel direction before any drag.
        Vector3 turret = game.transform.forward, barrel = head.localRotation * Vector3.forward;

        // A sideways drag turns the turret and leaves the barrel; the reverse drag turns it back.
        Host.Drag(3, 1);
        Frames(1);
        Assert.True(Vector3.Distance(turret, game.transform.forward) > 0.1f);
        Near(barrel, head.localRotation * Vector3.forward);
        Host.Drag(-3, -1);
        Frames(1);
        Near(turret, game.transform.forward);

        // A vertical drag tilts the barrel down while the turret keeps its facing.
        Host.Drag(0, -3);
        Frames(1);
        Near(turret, game.transform.forward);
        Assert.True((head.localRotation * Vector3.forward).y < barrel.y - 0.1f);
    }

    // ---- target game ----

    static ConctrolTarget StartTargetGame()
    {
        Host.LoadScene("targets");
        Frames(2);
        return Find<ConctrolTarget>("targetGame");
    }

    /// <summary>Aims the Player at the target at x, 30 ahead, by a drag (10° a pixel), then fires.</summary>
    static void Shoot(float x)
    {
        Vector3 forward = Child("Player").transform.forward;
        // The angle from the current heading to a target at (x, 30), in degrees, is divided by 10
        // to give pixels; e.g. straight ahead to x 3 is atan2(3, 30) = 5.71°, a drag of 0.571.
        Host.Drag((float)((Math.Atan2(x, 30) - Math.Atan2(forward.x, forward.z)) * 180 / Math.PI / 10), 0);
        Frames(1);
        Find<Button>("Canvas/fire").onClick.Invoke();
    }

    [Fact]
    public void TargetGameFireButtonHitsAndThreeHitsGoToTheNextLevel()
    {
        ConctrolTarget control = StartTargetGame();
        // Level 1's row stands 30 ahead at y -1.2, at x -3, 0 and 3.
        Near(new Vector3(-3f, -1.2f, 30f), control.left.transform.position);
        Near(new Vector3(0f, -1.2f, 30f), control.mid.transform.position);
        Near(new Vector3(3f, -1.2f, 30f), control.right.transform.position);
        Assert.True(Child("Canvas/Text").activeSelf);

        Shoot(0);
        Assert.Equal(1, GameData.b_count);
        // Up to 120 frames are allowed for the bullet's flight; the hit target hides, its sound
        // plays, the bullet is removed and no miss is counted.
        FramesUntil(() => GameData.score == 1, 120);
        Assert.False(control.mid.activeSelf);
        Assert.True(Find<AudioSource>("targetGame/targets").isPlaying);
        Assert.Null(Child("bullet(Clone)"));
        Assert.Equal(0, GameData.miss);

        Shoot(-3);
        FramesUntil(() => GameData.score == 2, 120);
        Assert.False(control.left.activeSelf);
        Shoot(3);
        // The third hit moves to level 2: the score restarts, all three targets return, and the
        // row starts near x -20 to slide in.
        FramesUntil(() => GameData.level == 2, 120);
        Assert.Equal(0, GameData.score);
        Assert.True(control.left.activeSelf && control.mid.activeSelf && control.right.activeSelf);
        Assert.True(control.right.transform.GetChild(0).GetComponent<BoxCollider>().enabled);
        Assert.InRange(control.mid.transform.position.x, -20f, -19f);
    }

    [Fact]
    public void TargetLevelsSlideThenDropInOrderAndWrapToLevelOne()
    {
        ConctrolTarget control = StartTargetGame();
        GameData.level = 2;
        control.ResetPosition(2);
        // 150 frames (3 s) into level 2, mid is at -5 and left at -2, 3 apart.
        Frames(150);
        Assert.Equal(-5f, control.mid.transform.position.x, 1);
        Assert.Equal(-2f, control.left.transform.position.x, 1);
        FramesUntil(() => control.mid.transform.position.x >= 0, 60);
        Frames(20);
        // The row stops within 0.11 of its places, with left at 3 and right at -3.
        Assert.InRange(control.mid.transform.position.x, 0f, 0.11f);
        Assert.InRange(control.left.transform.position.x, 3f, 3.11f);
        Assert.InRange(control.right.transform.position.x, -3f, -2.89f);

        GameData.level = 3;
        control.ResetPosition(3);
        Frames(50);
        // Level 3 starts the targets high: after 50 frames left is at 5 and the others at 10.
        Assert.Equal(new[] { 5f, 10f, 10f }, new[] { control.left, control.mid, control.right }.Select(t => (float)Math.Round(t.transform.position.y, 1)));
        Frames(120);
        // They drop one at a time: left lands first at -1.2, mid is falling and right still waits
        // at 10; after 250 more frames all three have landed.
        Assert.InRange(control.left.transform.position.y, -1.31f, -1.19f);
        Assert.InRange(control.mid.transform.position.y, 0f, 9.9f);
        Assert.Equal(10f, control.right.transform.position.y);
        Frames(250);
        foreach (GameObject target in new[] { control.left, control.mid, control.right })
        {
            Assert.InRange(target.transform.position.y, -1.31f, -1.19f);
        }

        // Three hits on level 3 go back to level 1's row.
        Shoot(0);
        FramesUntil(() => GameData.score == 1, 120);
        Shoot(control.left.transform.position.x);
        FramesUntil(() => GameData.score == 2, 120);
        Shoot(control.right.transform.position.x);
        FramesUntil(() => GameData.level == 1, 120);
        // The row of level 1 stands still: mid keeps its place 10 frames later.
        Near(new Vector3(0f, -1.2f, 30f), control.mid.transform.position);
        Frames(10);
        Near(new Vector3(0f, -1.2f, 30f), control.mid.transform.position);
    }

    /// <summary>A bullet that meets nothing is a miss once: at its 2 s timeout, or at z 40 if it gets there first.</summary>
    [Theory]
    [InlineData(0f, 100)]
    [InlineData(20f, 68)]
    public void TargetMissCountsOnce(float playerZ, int frames)
    {
        StartTargetGame();
        // At x 10 the bullet passes the targets; from z 0 it times out at 2 s (100 frames), and
        // from z 20 it reaches z 40 first, by frame 68.
        Child("Player").transform.position = new Vector3(10f, 0f, playerZ);
        Find<Button>("Canvas/fire").onClick.Invoke();
        // The check brackets the expected frame: no miss two frames before it, and one miss with
        // the bullet gone a frame after it.
        Frames(frames - 2);
        Assert.Equal(0, GameData.miss);
        Assert.NotNull(Child("bullet(Clone)"));
        Frames(3);
        Assert.Equal(1, GameData.miss);
        Assert.Null(Child("bullet(Clone)"));
        // 100 more frames still count only one miss.
        Frames(100);
        Assert.Equal(1, GameData.miss);
        Assert.Equal(0, GameData.score);
    }

    // ---- character ----

    static void Press(string label)
    {
        // Single requires exactly one button with this label; the text after the first '(' gives
        // x, y, width and height, and the click goes to the centre.
        string line = Host.Gui.Single(l => l.StartsWith("button '" + label + "'"));
        float[] rect = line.Substring(line.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Host.Click(rect[0] + rect[2] / 2, rect[1] + rect[3] / 2);
        Frames(1);
    }

    static bool Playing(string state)
    {
        // Checks the current state of animator layer 0.
        return Find<Animator>("character").GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    [Fact]
    public void CharacterMovesAgainstTheDragAndItsButtonsPlayStates()
    {
        Host.LoadScene("model");
        Frames(2);
        GameObject character = Child("character");
        Host.Drag(10, -5);
        Frames(1);
        // A drag of (10, -5) moves the character the opposite way at 0.04 units a pixel, to (-0.4,
        // 0.2, 5).
        Near(new Vector3(-0.4f, 0.2f, 5f), character.transform.position);

        Press("走");
        Assert.True(Playing("Walk"));
        Press("跳");
        Assert.True(Playing("Jump"));
        // The reset button returns to Idle and puts the character back at (0, 0, 5).
        Press("重置");
        Assert.True(Playing("Idle"));
        Near(new Vector3(0f, 0f, 5f), character.transform.position);
    }

    [Fact]
    public void PhotoWritesAPngAndHidesTheControlsForASecond()
    {
        Host.LoadScene("model");
        Frames(2);
        GameObject back = Child("back");
        Press("拍照");
        string shot = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "ScreenShot*.png"));
        // The file must begin with the PNG signature bytes.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(shot).Take(4));

        Frames(1);
        // From the next frame the back button and all GUI are hidden; still so at frame 46, and
        // back by frame 56, about one second.
        Assert.False(back.activeSelf);
        Assert.Empty(Host.Gui);
        Frames(45);
        Assert.False(back.activeSelf);
        Frames(10);
        Assert.True(back.activeSelf);
        Assert.Equal(4, Host.Gui.Count(l => l.StartsWith("button")));
    }

    // ---- host buttons ----

    [Fact]
    public void BackAsksTheHostForWindow111AndExitQuits()
    {
        Host.LoadScene("model");
        Frames(1);
        // The back button logs a request for window 111 to the host.
        Find<Button>("back").onClick.Invoke();
        Assert.Contains("SDKUtil._ShowWndTest: 111", Log());
        Test.SendTargetId("card1");
        Assert.Contains("Test SendTargetId:card1", Log());

        Assert.False(Host.QuitRequested);
        // Only the exit button requests quit.
        Find<Button>("exit").onClick.Invoke();
        Assert.True(Host.QuitRequested);
    }

    // ---- loading ----

    [Fact]
    public void LoadingCountsToOneHundredThenOpensTheNextScene()
    {
        Host.LoadScene("loading");
        Frames(100);
        // After 100 frames the loading scene is still current; the next scene must follow within 5
        // frames.
        Assert.Equal("loading", Host.CurrentScene);
        FramesUntil(() => Host.CurrentScene == "ufo", 5);
        Assert.Null(Child("Loading"));
        // The ufo scene's scan line shows that the next scene is ufo in scan mode.
        Assert.NotNull(Child("Canvas/Ray"));
    }
}
