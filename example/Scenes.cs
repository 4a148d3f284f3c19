/*
 * Builds, for each scene name, the object tree the game scripts look up: Register hands Host a
 * builder per name, which Host runs when that scene loads. Child makes scene objects under a
 * parent, and Asset makes template objects that are registered as prefabs by name. The builders
 * then wire script fields to those objects directly. Rig supplies the AR camera and its first card
 * target, and the ufo and video scenes hang their content under that target by finding it by name.
 * Settings are read from environment variables with fallbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the Unity player loads from the app's scenes: only the objects, names and prefabs that
/// the scripts look up, one scene per game.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These initializers run once, when Scenes is first used, so later changes to the environment
    /// are not seen.
    /// </summary>
    public static string AppKey = Setting("ZALRAVIK_APPKEY", "");
    public static string Secret = Setting("ZALRAVIK_SECRET", "");
    public static string WebClip = Setting("WEB_CLIP", "http://127.0.0.1:8765/videos/web.mp4");

    /// <summary>
    /// An empty variable counts as unset and yields the fallback.
    /// </summary>
    public static string Setting(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    public static void Register()
    {
        Host.RegisterScene("loading", () => new GameObject("Loading").AddComponent<Loading>());
        Host.RegisterScene("ufo", Ufo);
        Host.RegisterScene("targets", Targets);
        Host.RegisterScene("model", Model);
        Host.RegisterScene("video", Video);
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local transform, so it starts
    /// at the parent's origin. Components are added in the order given, and a null parent leaves
    /// the object at the root.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>
    /// Works like Child but starts from Host.NewAsset and takes no parent; it makes the templates
    /// handed to Host.RegisterPrefab.
    /// </summary>
    static GameObject Asset(string name, params Type[] components)
    {
        GameObject go = Host.NewAsset(name);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>The AR camera rig, with its card target "modleTarget" (card1).</summary>
    static GameObject Rig()
    {
        GameObject rig = new GameObject("ZalraVikCamera");
        ZalraVikEngineMonoBehaviour engine = rig.AddComponent<ZalraVikEngineMonoBehaviour>();
        engine.AppKey = AppKey;
        engine.Secret = Secret;
        rig.AddComponent<ZalraVikTargetManager>();
        Child(rig, "camera", typeof(Camera), typeof(ZalraVikCamera));
        // The ufo and video builders find this child by the name "modleTarget", so the two must
        // change together.
        Card(rig, "modleTarget", "card1");
        return rig;
    }

    static GameObject Card(GameObject rig, string name, string dataName)
    {
        // Every card reads from the "cards" data set; dataName picks the card within it, and each
        // card is sized 100 by 100.
        ZalraVikTarget target = Child(rig, name).AddComponent<ZalraVikTarget>();
        target.NFTDataSetName = "cards";
        target.NFTDataName = dataName;
        target.NFTPixelWidth = 100f;
        target.NFTPixelHeight = 100f;
        return target.gameObject;
    }

    static void Ufo()
    {
        // Registers UFOenemy_1 to UFOenemy_3, each tagged Enemy, under its own name.
        for (int i = 1; i <= 3; i++)
        {
            GameObject enemy = Asset("UFOenemy_" + i, typeof(BoxCollider));
            enemy.tag = "Enemy";
            Host.RegisterPrefab(enemy.name, enemy);
        }
        Host.RegisterPrefab("bullent", Asset("bullent", typeof(BoxCollider)));
        Host.RegisterPrefab("explosion", Asset("explosion", typeof(DestroyGameObject)));

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<GameObjManger>();
        canvas.AddComponent<EasyGesture>();
        GameObject ray = Child(canvas, "Ray", typeof(MoveRay));
        ray.transform.localPosition = new Vector3(0f, 300f, 0f);
        Child(canvas, "restsm", typeof(Button), typeof(CXSM));
        Child(canvas, "yzm");
        // Built inactive, so it shows only when a script turns it on.
        Child(canvas, "InformationText", typeof(Text), typeof(Button), typeof(InforButton)).SetActive(false);
        Child(canvas, "InforButton", typeof(Text));
        Child(canvas, "Text", typeof(Text));
        GameObject modelUI = Child(canvas, "modelUI");
        GameObject proText = Child(canvas, "proText", typeof(Text));
        proText.SetActive(false);

        BraroTo braroTo = new GameObject("BraroTo").AddComponent<BraroTo>();
        braroTo.ray = ray;
        braroTo.modeleui = modelUI;
        braroTo.proText = proText.GetComponent<Text>();
        new GameObject("GameData").AddComponent<GameData>();

        // The game hangs under the rig's card target, found by name, so it sits on card1.
        GameObject content = Child(Rig().transform.FindChild("modleTarget").gameObject, "ufoContent", typeof(ZalraVikObjectMonoBehaviour));
        GameObject game = Child(content, "ufoGame", typeof(GameManage), typeof(AudioSource), typeof(DragExample));
        GameObject pos = Child(game, "Pos");
        // UFOs come in from between the turret and the camera, on its line of sight to the turret,
        // so a bullet fired at a tapped point meets them in flight.
        for (int i = 0; i < 4; i++)
        {
            // The positions scale one vector: p0 is (-10, 60, -10), p1 is 1.25 times that, and p3
            // is (-17.5, 105, -17.5).
            Child(pos, "p" + i).transform.localPosition = new Vector3(-10f, 60f, -10f) * (1f + 0.25f * i);
        }
        GameObject head = Child(Child(game, "Gun"), "launcher_head");
        // The bullet flies along its local -z, so the muzzle faces back.
        Child(head, "muzzle").transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        // launcher_head is the head that carries the muzzle, not the Gun above it.
        game.GetComponent<DragExample>().launcher_head = head;
    }

    static void Targets()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<EasyGesture>();
        Child(canvas, "Text", typeof(Text));
        // The rig is built for its camera and card target; nothing here keeps a reference to it.
        Rig();

        GameObject bullet = Asset("bullet", typeof(Bullets), typeof(BoxCollider));
        Player player = new GameObject("Player").AddComponent<Player>();
        player.bullet = bullet;
        // Here the player object itself is the launcher head.
        player.gameObject.AddComponent<DragExample>().launcher_head = player.gameObject;
        // A "bullent" child placed 1.2 units below the player.
        Child(player.gameObject, "bullent").transform.localPosition = new Vector3(0f, -1.2f, 0f);
        // The fire button calls SendBullet on the player built above.
        Child(canvas, "fire", typeof(Button)).GetComponent<Button>().onClick.AddListener(player.SendBullet);

        ConctrolTarget control = new GameObject("targetGame").AddComponent<ConctrolTarget>();
        GameObject targets = Child(control.gameObject, "targets", typeof(AudioSource));
        control.left = Child(targets, "left");
        control.mid = Child(targets, "mid");
        control.right = Child(targets, "right");
        // Each of the three targets gets a "board" child with a BoxCollider.
        foreach (GameObject target in new[] { control.left, control.mid, control.right })
        {
            Child(target, "board", typeof(BoxCollider));
        }
        // control.player is the same object that holds the Player and DragExample components.
        control.player = player.gameObject;
    }

    static void Model()
    {
        // This scene has no AR rig; its three objects sit at the root.
        GameObject back = Child(null, "back", typeof(Button), typeof(BackButtonClick));
        ControlModle character = Child(null, "character", typeof(Animator)).AddComponent<ControlModle>();
        character.back = back;
        // Placed 5 units along z from the origin.
        character.transform.position = new Vector3(0f, 0f, 5f);
        EventFunc exit = Child(null, "exit", typeof(Button)).AddComponent<EventFunc>();
        exit.GetComponent<Button>().onClick.AddListener(exit.ExitApp);
    }

    static void Video()
    {
        GameObject rig = Rig();
        // The looping local clip local.mp4 plays under card1, the rig's own target.
        VideoPlayerMonoBehaviour local = Child(Child(rig.transform.FindChild("modleTarget").gameObject, "localContent", typeof(GarrarioMonoBehaviour)), "video", typeof(MeshRenderer)).AddComponent<VideoPlayerMonoBehaviour>();
        local.m_isLocal = true;
        local.m_localPath = "local.mp4";
        local.m_isLoop = true;
        // A second card target, webTarget on card2, is added to the same rig and plays the clip at
        // WebClip.
        VideoPlayerMonoBehaviour web = Child(Child(Card(rig, "webTarget", "card2"), "webContent", typeof(GarrarioMonoBehaviour)), "webVideo", typeof(MeshRenderer)).AddComponent<VideoPlayerMonoBehaviour>();
        web.m_isLocal = false;
        web.m_localPath = "";
        web.m_webUrl = WebClip;
    }
}
