// Stand-in for the Unity engine: the player's scene and frame loop, driven by the host program through Host.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Host
    {
        public static string DataPath = Path.Combine(Path.GetTempPath(), "unity-player", "data");
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player", "persistent");
        public static string TemporaryCachePath = Path.Combine(Path.GetTempPath(), "unity-player", "cache");
        public static string StreamingAssetsFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static List<string> ResourceFolders = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };
        public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static float DeltaTime = 0.02f;

        internal static int screenWidth = 640, screenHeight = 360;
        internal static ScreenOrientation screenOrientation = ScreenOrientation.LandscapeLeft;
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static List<string> gui = new List<string>();
        static string currentScene;
        internal static bool quitRequested;

        public static void SetScreen(int width, int height, ScreenOrientation orientation)
        {
            screenWidth = width;
            screenHeight = height;
            screenOrientation = orientation;
        }

        public static void Reset()
        {
            foreach (var g in Scene.objects.Where(o => o.transform.parentTransform == null).ToList())
                Scene.DestroyNow(g);
            Scene.Clear();
            prefabs.Clear();
            scenes.Clear();
            while (posted.TryDequeue(out _)) { }
            gui = new List<string>();
            currentScene = null;
            quitRequested = false;
            Input.Clear();
            Resources.ClearCache();
            Application.ClearLevelLoads();
            Time.Reset();
        }

        public static void RegisterPrefab(string name, GameObject prefab)
        {
            Scene.MakeAsset(prefab);
            prefabs[name] = prefab;
        }

        public static GameObject NewAsset(string name) { return new GameObject(name, false); }

        public static void RegisterScene(string name, Action build)
        {
            scenes.RemoveAll(s => s.name == name);
            scenes.Add((name, build));
        }

        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }
        internal static string SceneName(int index) { return index >= 0 && index < scenes.Count ? scenes[index].name : null; }

        public static void LoadScene(string name)
        {
            int index = SceneIndex(name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not registered with Host.RegisterScene");
            foreach (var g in Scene.objects.Where(o => o.transform.parentTransform == null).ToList())
                Scene.DestroyNow(g);
            currentScene = name;
            Scene.holding = true;
            try { scenes[index].build(); }
            finally { Scene.holding = false; }
            foreach (var g in Scene.objects.ToList())
                foreach (var c in g.components.ToList()) Scene.Refresh(c);
        }

        public static string CurrentScene { get { return currentScene; } }
        public static bool QuitRequested { get { return quitRequested; } }

        public static void Frame()
        {
            Time.BeginFrame(DeltaTime);
            Input.BeginFrame();
            while (posted.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogError(e); }
            }
            Application.TickLevelLoads();
            Scene.RunStarts();
            // FixedUpdate runs exactly once per Frame here, whereas Unity runs it on a fixed
            // timestep, which can mean zero or several times in one frame.
            Scene.Broadcast("FixedUpdate");
            Physics.CheckCollisions();
            Scene.Broadcast("Update");
            Coroutines.Tick();
            Timers.Tick();
            Scene.Broadcast("LateUpdate");
            GUI.BeginFrame();
            // OnGUI is sent once per Frame here, whereas Unity calls it several times per frame,
            // once for layout, once for repaint and once for each input event.
            Scene.Broadcast("OnGUI");
            gui = GUI.EndFrame();
            Scene.RunDestroys();
            Input.EndFrame();
            Time.EndFrame();
        }

        public static void Pause(bool paused)
        {
            foreach (var g in Scene.objects.ToList())
                if (!g.destroyed && g.activeInHierarchy) Messages.SendToObject(g, "OnApplicationPause", paused);
        }

        public static void Click(float x, float y) { Input.PendClick(x, y); }
        public static void Drag(float dx, float dy) { Input.PendDrag(dx, dy); }
        public static void Key(KeyCode key) { Input.PendKey(key); }
        public static void Post(Action action) { posted.Enqueue(action); }
        public static IReadOnlyList<string> Gui { get { return gui; } }

        public static string Describe()
        {
            var sb = new StringBuilder();
            foreach (var g in Scene.objects.ToList())
                if (g.transform.parentTransform == null) Describe(g, 0, sb);
            foreach (var line in gui) sb.Append("gui: ").Append(line).Append('\n');
            return sb.ToString();
        }

        static void Describe(GameObject g, int depth, StringBuilder sb)
        {
            if (g.destroyed || !g.activeSelf) return;
            sb.Append(' ', depth * 2).Append(g.name);
            foreach (var text in g.components.OfType<UI.Text>())
                if (!text.destroyed && text.enabled) sb.Append(" '").Append(text.text).Append('\'');
            if (g.transform.position != Vector3.zero) sb.Append(" at ").Append(g.transform.position);
            foreach (var animator in g.components.OfType<Animator>()) sb.Append(" playing ").Append(animator.state);
            foreach (var renderer in g.components.OfType<Renderer>())
                if (renderer.sharedMaterial != null) sb.Append(" material ").Append(renderer.sharedMaterial.name).Append(renderer.enabled ? "" : " (hidden)");
            sb.Append('\n');
            foreach (var child in g.transform.children.ToList()) Describe(child.go, depth + 1, sb);
        }

        internal static string Folder(string path)
        {
            if (!string.IsNullOrEmpty(path)) Directory.CreateDirectory(path);
            return path;
        }
    }

    static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool holding;
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static void Clear()
        {
            objects.Clear();
            pendingStarts.Clear();
            destroys.Clear();
            holding = false;
            Coroutines.Clear();
            Timers.Clear();
            Physics.Clear();
        }

        internal static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (var child in g.transform.children.ToList())
                foreach (var x in Subtree(child.go)) yield return x;
        }

        // Brings the script's state in line with its object's activity: Awake once, then OnEnable/OnDisable on change.
        internal static void Refresh(Component c)
        {
            if (holding || c.destroyed || !(c is MonoBehaviour mb) || c.go == null || !c.go.inScene || c.go.destroyed) return;
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
                if (mb.destroyed || mb.go.destroyed) return;
                active = mb.go.activeInHierarchy;
            }
            bool shouldLive = active && mb.enabledSelf;
            if (shouldLive && !mb.live)
            {
                mb.live = true;
                if (!mb.started) pendingStarts.Add(mb);
                Messages.Send(mb, "OnEnable");
            }
            else if (!shouldLive && mb.live)
            {
                mb.live = false;
                Messages.Send(mb, "OnDisable");
            }
            if (!mb.go.activeInHierarchy) Coroutines.StopAll(mb);
        }

        internal static void RefreshTree(GameObject g)
        {
            if (holding || !g.inScene) return;
            foreach (var x in Subtree(g).ToList())
                foreach (var c in x.components.ToList()) Refresh(c);
        }

        internal static void MakeAsset(GameObject g)
        {
            foreach (var x in Subtree(g).ToList())
            {
                if (!x.inScene) continue;
                x.inScene = false;
                objects.Remove(x);
                foreach (var c in x.components) c.live = false;
            }
        }

        internal static void Reparented(GameObject g)
        {
            var p = g.transform.parentTransform;
            if (p != null && !p.go.inScene && g.inScene) { MakeAsset(g); return; }
            if (p != null && p.go.inScene && !g.inScene)
                foreach (var x in Subtree(g))
                    if (!x.inScene) { x.inScene = true; objects.Add(x); }
            RefreshTree(g);
        }

        internal static void RunStarts()
        {
            var list = pendingStarts.ToList();
            pendingStarts.Clear();
            foreach (var mb in list)
            {
                if (!mb.live || mb.started || mb.destroyed) continue;
                mb.started = true;
                Messages.Send(mb, "Start");
            }
        }

        internal static List<MonoBehaviour> LiveScripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects)
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb && mb.live && mb.started) list.Add(mb);
            return list;
        }

        internal static void Broadcast(string message)
        {
            foreach (var mb in LiveScripts())
                if (mb.live && !mb.destroyed && Messages.Has(mb, message)) Messages.Send(mb, message);
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var g in objects.ToList())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var g in objects)
            {
                if (g.destroyed || g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
                var t = g.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parentTransform;
                    match = t != null && t.go.name == parts[i];
                }
                if (match && rooted && t.parentTransform != null) match = false;
                if (match) return g;
            }
            return null;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroys.Add((obj, Time.now + Math.Max(0f, delay)));
        }

        internal static void RunDestroys()
        {
            var due = destroys.Where(d => d.due <= Time.now + 1e-6).ToList();
            destroys.RemoveAll(d => d.due <= Time.now + 1e-6);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject g:
                    var all = Subtree(g).ToList();
                    foreach (var x in all)
                        foreach (var mb in x.components.OfType<MonoBehaviour>().ToList())
                            if (mb.live && !mb.destroyed) { mb.live = false; Messages.Send(mb, "OnDisable"); }
                    foreach (var x in all)
                        foreach (var mb in x.components.OfType<MonoBehaviour>().ToList())
                            if (mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                    g.transform.parentTransform?.children.Remove(g.transform);
                    g.transform.parentTransform = null;
                    foreach (var x in all)
                    {
                        x.destroyed = true;
                        foreach (var c in x.components) c.destroyed = true;
                        objects.Remove(x);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m.live) { m.live = false; Messages.Send(m, "OnDisable"); }
                        if (m.awoken) Messages.Send(m, "OnDestroy");
                    }
                    c.go?.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        internal static Object Instantiate(Object original)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                var copy = original.ShallowCopy();
                // An object that is neither a game object nor a component is copied field by
                // field, so its arrays, lists and other references stay shared with the original,
                // whereas Unity's Instantiate copies its serialized data.
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var sources = Subtree(source).ToList();
            foreach (var g in sources)
            {
                // ShallowCopy copies every field, including private and non-serialized ones,
                // whereas Unity's clone carries over only serialized fields.
                map[g] = g.ShallowCopy();
                foreach (var c in g.components) map[c] = c.ShallowCopy();
            }
            foreach (var clone in map.Values.ToList()) Remap(clone, map);
            foreach (var g in sources)
            {
                var clone = (GameObject)map[g];
                clone.inScene = true;
                foreach (var c in clone.components)
                {
                    c.awoken = c.live = c.started = false;
                    c.AfterClone();
                }
                objects.Add(clone);
            }
            var root = (GameObject)map[source];
            var rt = root.transform;
            rt.parentTransform = null;
            rt.localPosition = source.transform.position;
            rt.localRotation = source.transform.rotation;
            root.name = source.name + "(Clone)";
            RefreshTree(root);
            return map[original];
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.FieldType.IsValueType && f.FieldType != typeof(string)));
                return fieldCache[type] = list.ToArray();
            }
        }

        // Unity's clone: references into the cloned hierarchy point to the clones; serialized arrays and lists are copied.
        static void Remap(Object clone, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(clone.GetType()))
            {
                var value = f.GetValue(clone);
                if (value == null) continue;
                if (value is Object o)
                {
                    if (map.TryGetValue(o, out var mapped)) f.SetValue(clone, mapped);
                }
                else if (value is Array array && f.FieldType.IsArray)
                {
                    var copy = (Array)array.Clone();
                    if (!copy.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                    f.SetValue(clone, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType(), value);
                    for (int i = 0; i < copy.Count; i++)
                        if (copy[i] is Object e && map.TryGetValue(e, out var m)) copy[i] = m;
                    f.SetValue(clone, copy);
                }
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() { running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.go == null || owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.go?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        static void Step(Coroutine co)
        {
            Advance(co);
            if (!co.done) return;
            foreach (var waiter in running.ToList())
                if (!waiter.done && ReferenceEquals(waiter.waitFor, co) && !waiter.owner.destroyed) Step(waiter);
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e, co.owner);
                    co.done = true;
                    return;
                }
                if (!moved) { co.stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = current;
                if (current is WaitForSeconds w) co.resumeAt = Time.now + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitFor)
            {
                case WaitForSeconds _: return Time.now + 1e-6 >= co.resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal static void Tick()
        {
            foreach (var co in running.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || co.owner.go == null || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (co.lastFrame == Time.frameCount || !Ready(co)) continue;
                Step(co);
            }
            running.RemoveAll(co => co.done);
        }
    }

    static class Timers
    {
        class Timer
        {
            public MonoBehaviour owner;
            public string name;
            public double due;
            public int frame;
            public bool cancelled;
        }

        static readonly List<Timer> timers = new List<Timer>();

        internal static void Clear() { timers.Clear(); }

        internal static void Add(MonoBehaviour owner, string name, float delay)
        {
            timers.Add(new Timer { owner = owner, name = name, due = Time.now + Math.Max(0f, delay), frame = Time.frameCount });
        }

        internal static void Tick()
        {
            foreach (var t in timers.ToList())
            {
                if (t.cancelled) continue;
                if (t.owner.destroyed) { t.cancelled = true; continue; }
                if (t.frame == Time.frameCount || Time.now + 1e-6 < t.due) continue;
                t.cancelled = true;
                Messages.Invoke(t.owner, t.name, Messages.NoArg, out bool found);
                if (!found) Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.name + " couldn't be called.");
            }
            timers.RemoveAll(t => t.cancelled);
        }
    }
}
