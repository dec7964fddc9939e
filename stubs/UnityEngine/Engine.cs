// Stand-in for the Unity engine's player loop and Instantiate: Time, the frame step that the host
// calls (Awake, Start, Update, Invoke, LateUpdate, then the destroys that are due), and the copy
// that Instantiate makes the way Unity's serialization does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The frame loop. The host calls Step for each frame and EndFrame after input it handled.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<(Object obj, double due)> Pending = new List<(Object, double)>();
        internal static readonly List<(MonoBehaviour mb, string method, double due)> Invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int s_copying;

        /// <summary>Every live object at the top of the hierarchy, active or not.</summary>
        public static IReadOnlyList<GameObject> Roots => s_roots;

        internal static void Wake(Component c)
        {
            if (s_copying > 0 || !(c is MonoBehaviour mb) || mb.m_awake || !c) return;
            mb.m_awake = true;
            s_behaviours.Add(mb);
            Call(mb, "Awake");
        }

        internal static void WakeTree(GameObject go)
        {
            if (s_copying > 0 || !go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToArray()) Wake(c);
            foreach (var t in go.transform.m_children.ToArray()) WakeTree(t.gameObject);
        }

        /// <summary>Runs a private or public method of that name without arguments, if the type has one.
        /// An exception is logged, as Unity does, and the frame goes on.</summary>
        internal static void Call(MonoBehaviour mb, string method)
        {
            var key = (mb.GetType(), method);
            if (!s_methods.TryGetValue(key, out var mi))
            {
                for (var t = mb.GetType(); mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[key] = mi;
            }
            if (mi == null) return;
            try { mi.Invoke(mb, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[Exception] {mb.GetType().Name}.{method}: {e.InnerException}"); }
        }

        static bool Runs(MonoBehaviour mb) => mb && mb.gameObject.activeInHierarchy;

        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.s_time += dt;
            var list = s_behaviours.ToArray();
            foreach (var mb in list)
                if (!mb.m_started && Runs(mb)) { mb.m_started = true; Call(mb, "Start"); }
            foreach (var mb in list) if (mb.m_started && Runs(mb)) Call(mb, "Update");
            foreach (var inv in Invokes.ToArray())
                if (inv.due <= Time.s_time) { Invokes.Remove(inv); if (inv.mb) Call(inv.mb, inv.method); }
            foreach (var mb in list) if (mb.m_started && Runs(mb)) Call(mb, "LateUpdate");
            EndFrame();
        }

        /// <summary>Carries out the destroys that are due.</summary>
        public static void EndFrame()
        {
            while (true)
            {
                var due = Pending.Where(p => p.due <= Time.s_time).ToList();
                if (due.Count == 0) break;
                foreach (var p in due) { Pending.Remove(p); Object.DestroyImmediate(p.obj); }
            }
            s_behaviours.RemoveAll(mb => !mb);
        }
    }

    /// <summary>Instantiate's copy: the hierarchy, each component's public and [SerializeField]
    /// fields, [Serializable] classes copied deeply. Other state starts from the field initialisers.</summary>
    static class Copier
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Copy(Object original, Transform parent, (Vector3, Quaternion)? pose)
        {
            // Instantiating a component or any other non-GameObject throws here; Unity copies
            // those too, a component together with its whole GameObject.
            if (!(original is GameObject src)) throw new NotSupportedException("Only GameObjects are instantiated here");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            EngineLoop.s_copying++;
            try
            {
                copy = CloneTree(src, map);
                copy.name = src.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, pair.Value);
                if (parent != null) copy.transform.SetParent(parent, false);
                if (pose is (Vector3 p, Quaternion r)) { copy.transform.position = p; copy.transform.rotation = r; }
            }
            finally { EngineLoop.s_copying--; }
            EngineLoop.WakeTree(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            var st = src.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[st] = go.transform;
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in st.m_children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var f)) return f;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute)) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField))))
                        l.Add(fi);
            return s_fields[type] = l.ToArray();
        }

        static void CopyFields(object from, object to)
        {
            foreach (var fi in Fields(from.GetType()))
                if (TryCopy(fi.GetValue(from), fi.FieldType, out var v)) fi.SetValue(to, v);
        }

        /// <summary>False for a type that Unity does not serialize; the field keeps its initial value.</summary>
        static bool TryCopy(object v, Type type, out object result)
        {
            result = null;
            // References to objects inside the copied hierarchy keep pointing at the originals
            // here; Unity points them at the matching copies.
            if (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) { result = v; return true; }
            if (type.IsArray)
            {
                if (v == null) return true;
                var a = (Array)v;
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (TryCopy(a.GetValue(i), type.GetElementType(), out var e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            // Generic types such as List<T> keep their initial value here, although Unity
            // serializes lists of serializable elements.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericType)
            {
                // A null field of a serializable class stays null here; Unity's serialization
                // gives such a field a new instance.
                if (v == null) return true;
                result = Activator.CreateInstance(v.GetType(), true);
                CopyFields(v, result);
                return true;
            }
            return false;
        }
    }
}
