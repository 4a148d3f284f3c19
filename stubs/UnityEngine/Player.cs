// Stand-in for the Unity engine: the player's application, screen, time, input and log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

    public static partial class Application
    {
        static readonly List<LevelLoad> levelLoads = new List<LevelLoad>();

        /// <summary>
        /// Unlike Unity, which reports the platform it actually runs on, this stub always says
        /// Android, always playing and never the editor.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string dataPath { get { return Host.Folder(Host.DataPath); } }
        public static string persistentDataPath { get { return Host.Folder(Host.PersistentDataPath); } }
        public static string temporaryCachePath { get { return Host.Folder(Host.TemporaryCachePath); } }
        public static string streamingAssetsPath { get { return "file://" + Host.StreamingAssetsFolder; } }
        public static NetworkReachability internetReachability { get { return Host.Reachability; } }
        public static string companyName { get { return "Braroto"; } }
        public static string productName { get { return "ZalraVik"; } }
        public static string bundleIdentifier { get { return "com.braroto.zalravik"; } }
        public static string unityVersion { get { return "5.3.4f1"; } }
        public static int loadedLevel { get { return Host.CurrentScene == null ? -1 : Host.SceneIndex(Host.CurrentScene); } }

        /// <summary>
        /// Unlike Unity, where Quit ends the player, this stub only sends OnApplicationQuit once to
        /// the active objects and sets a flag.
        /// </summary>
        public static void Quit()
        {
            if (Host.quitRequested) return;
            Host.quitRequested = true;
            foreach (var g in Scene.objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy) Messages.SendToObject(g, "OnApplicationQuit", Messages.NoArg);
        }

        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(Host.SceneName(index) ?? ("#" + index)); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            var load = new LevelLoad(name);
            if (Host.SceneIndex(name) < 0) Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            else levelLoads.Add(load);
            return load;
        }

        internal static void ClearLevelLoads() { levelLoads.Clear(); }

        /// <summary>
        /// Unlike Unity, where progress follows real loading, each tick here adds a fixed 0.3 up to
        /// the 0.9 cap, and activation is allowed on the next tick.
        /// </summary>
        internal static void TickLevelLoads()
        {
            foreach (var load in levelLoads.ToArray())
            {
                if (load.loadProgress < 0.9f) load.loadProgress = Math.Min(0.9f, load.loadProgress + 0.3f);
                else if (load.allowSceneActivation)
                {
                    levelLoads.Remove(load);
                    Host.LoadScene(load.scene);
                    load.loadProgress = 1f;
                    load.done = true;
                }
            }
        }

        class LevelLoad : AsyncOperation
        {
            internal readonly string scene;
            internal float loadProgress;
            internal bool done;
            internal LevelLoad(string scene) { this.scene = scene; }
            public override bool isDone { get { return done; } }
            public override float progress { get { return loadProgress; } }
        }
    }

    public static class Screen
    {
        public static int width { get { return Host.screenWidth; } }
        public static int height { get { return Host.screenHeight; } }
        public static ScreenOrientation orientation { get { return Host.screenOrientation; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed values, not read from the device as Unity does.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "0f3c1b2a9d8e4f5a6b7c8d9e0a1b2c3d"; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
        public static string deviceModel { get { return "Stand-in Android device"; } }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double now;
        public static float time { get { return (float)now; } }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void BeginFrame(float delta) { deltaTime = delta; frameCount++; }
        internal static void EndFrame() { now += deltaTime; }
        internal static void Reset() { now = 0; deltaTime = 0; frameCount = 0; }
    }

    public enum TouchPhase { Began, Moved }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Home = 278, Menu = 319, Mouse0 = 323 }

    public static class Input
    {
        class State
        {
            public readonly List<Touch> touches = new List<Touch>();
            public readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
            public bool mouseDown;
        }

        static readonly object gate = new object();
        static State pending = new State(), current = new State();
        static Vector3 mouse, pendingMouse;

        public static int touchCount { get { return current.touches.Count; } }
        public static Touch GetTouch(int index) { return current.touches[index]; }
        public static Vector3 mousePosition { get { return mouse; } }
        /// <summary>
        /// Unlike Unity, the mouse position changes only on a click, not when the pointer moves.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && current.mouseDown; }
        public static bool GetKeyDown(KeyCode key) { return current.keys.Contains(key); }

        internal static void PendClick(float x, float y)
        {
            lock (gate)
            {
                pendingMouse = new Vector3(x, Host.screenHeight - y, 0);
                pending.mouseDown = true;
                pending.touches.Add(new Touch { phase = TouchPhase.Began });
            }
        }

        internal static void PendDrag(float dx, float dy)
        {
            lock (gate)
            {
                var delta = new Vector2(dx, dy);
                pending.touches.Add(new Touch { deltaPosition = delta, phase = TouchPhase.Moved });
            }
        }

        internal static void PendKey(KeyCode key) { lock (gate) pending.keys.Add(key); }

        internal static void BeginFrame()
        {
            lock (gate)
            {
                current = pending;
                pending = new State();
                if (current.mouseDown) { mouse = pendingMouse; }
            }
        }

        internal static void EndFrame() { current = new State(); }

        internal static void Clear()
        {
            lock (gate)
            {
                pending = new State();
                current = new State();
                mouse = pendingMouse = Vector3.zero;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message); }
        /// <summary>
        /// The context argument is ignored here, and output goes to standard output instead of
        /// Unity's log.
        /// </summary>
        public static void Log(object message, Object context) { Write(message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogError(object message, Object context) { Write("Error: " + message); }
        static void Write(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get { return true; } }
        public virtual float progress { get { return 1f; } }
        public bool allowSceneActivation { get; set; } = true;
    }
}
