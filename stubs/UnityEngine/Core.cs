// Stand-in for the Unity engine: objects, game objects, components, scripts and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int lastId;
        internal bool destroyed;
        internal int instanceId = System.Threading.Interlocked.Increment(ref lastId);
        string objectName;
        /// <summary>
        /// After a destroy, name still returns the stored value here, while Unity throws
        /// MissingReferenceException when a destroyed object's members are used.
        /// </summary>
        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!ReferenceEquals(obj, null)) Scene.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!ReferenceEquals(obj, null)) Scene.DestroyNow(obj); }

        public static Object Instantiate(Object original) { return Scene.Instantiate(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Scene.Instantiate(original); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Scene.FindObjects(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Scene.FindObjects(type).ToList();
            var array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }

        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.instanceId = System.Threading.Interlocked.Increment(ref lastId); return o; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return (destroyed ? "null" : name) + " (" + GetType().FullName + ")"; }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool isActiveSelf = true, inScene;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            tag = "Untagged";
            transformComponent = new Transform();
            transformComponent.go = this;
            components.Add(transformComponent);
            this.inScene = inScene;
            if (inScene) Scene.objects.Add(this);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// tag accepts any string here, unlike Unity, which throws for a tag not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; }
        /// <summary>
        /// layer stores any int in this stub, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return isActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.go.isActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (isActiveSelf == value) return;
            isActiveSelf = value;
            Scene.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Scene.Refresh(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInChildren<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (var child in g.transformComponent.children.ToArray()) CollectInChildren(child.go, includeInactive, list);
        }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, Messages.NoArg, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = inScene && activeInHierarchy && !destroyed && Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (var g in Scene.Subtree(this).ToList())
                if (g.inScene && g.activeInHierarchy && !g.destroyed && Messages.SendToObject(g, methodName, parameter)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name) { return Scene.Find(name); }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started;

        public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transformComponent; } }
        /// <summary>
        /// Component.tag has only a getter here, while Unity's also has a setter.
        /// </summary>
        public string tag { get { return go.tag; } }
        internal virtual bool enabledSelf { get { return true; } }
        internal virtual void AfterClone() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set { if (isEnabled == value) return; isEnabled = value; Scene.Refresh(this); }
        }
        internal override bool enabledSelf { get { return isEnabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }

        public void Invoke(string methodName, float time) { Timers.Add(this, methodName, time); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] Lookup(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var found)) return found;
                found = Array.Empty<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var declared = t.GetMethods(Flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
                    if (declared.Length > 0) { found = declared; break; }
                }
                cache[(type, name)] = found;
                return found;
            }
        }

        internal static bool Has(MonoBehaviour mb, string name) { return Lookup(mb.GetType(), name).Length > 0; }

        static MethodInfo Choose(MethodInfo[] methods, object arg)
        {
            if (arg != NoArg)
                foreach (var m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            foreach (var m in methods) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        // Calls the message on the script (a method with no parameter is called without the argument).
        internal static object Invoke(MonoBehaviour mb, string name, object arg, out bool found)
        {
            var method = Choose(Lookup(mb.GetType(), name), arg);
            found = method != null;
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException ?? e, mb);
            }
            catch (ArgumentException e)
            {
                Debug.LogError(e, mb);
            }
            return null;
        }

        internal static readonly object NoArg = new object();

        // A message that returns an IEnumerator runs as a coroutine, as Unity does.
        internal static bool Send(MonoBehaviour mb, string name) { return Send(mb, name, NoArg); }
        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            var result = Invoke(mb, name, arg, out bool found);
            if (result is IEnumerator routine && found) Coroutines.Start(mb, routine);
            return found;
        }

        internal static bool SendToObject(GameObject g, string name, object arg)
        {
            bool received = false;
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && Send(mb, name, arg)) received = true;
            return received;
        }
    }
}
