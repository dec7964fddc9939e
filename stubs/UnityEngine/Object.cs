// Stand-in for the Unity engine's object model: Object with Unity's null rule, GameObject,
// Component, Transform, MonoBehaviour with its lifecycle, Instantiate copying as Unity's
// serialization does, and Destroy. Nothing is drawn. The host drives the frames through
// EngineLoop. Only what the add-on and the other stand-ins call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        string m_name = "";
        public virtual string name { get => m_name; set => m_name = value; }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        /// <summary>A destroyed object equals null; two objects are equal only when they are the same.</summary>
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, null) ? !Alive(b) : ReferenceEquals(b, null) ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => (T)Copier.Copy(original, null, null);
        /// <summary>Every caller passes worldPositionStays false: the copy keeps its local pose under the parent.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Copier.Copy(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Copier.Copy(original, null, (position, rotation));

        /// <summary>Done at the end of the frame, or of the frame in which the delay runs out.</summary>
        public static void Destroy(Object obj, float delay = 0f)
        {
            if (obj) EngineLoop.Pending.Add((obj, Time.timeAsDouble + delay));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.m_destroyed = true;
        }

        /// <summary>
        /// Does nothing here, whereas Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        bool m_active = true;
        /// <summary>
        /// A plain field here with no range check. Unity's layer property only takes 0 to 31, and
        /// Physics.Raycast here shifts 1 by this value.
        /// </summary>
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
            EngineLoop.s_roots.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Turning an object off runs no callback here, whereas Unity sends OnDisable to its
        /// behaviours when it goes inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            if (value) EngineLoop.WakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is BoxCollider b) Physics.s_boxes.Add(b);
        }

        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t && c) return t; return default; }
        public T[] GetComponents<T>() => m_components.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        void Collect<T>(List<T> l, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components) if (c is T t && c) l.Add(t);
            foreach (var child in transform.m_children) child.gameObject.Collect(l, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }

        internal void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (var child in transform.m_children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in m_components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            transform.m_parent?.m_children.Remove(transform);
            transform.m_parent = null;
            m_destroyed = transform.m_destroyed = true;
            EngineLoop.s_roots.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        internal virtual void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is MonoBehaviour mb && mb.m_awake) EngineLoop.Call(mb, "OnDestroy");
            m_destroyed = true;
            m_gameObject.m_components.Remove(this);
            if (this is BoxCollider b) Physics.s_boxes.Remove(b);
        }
    }

    /// <summary>
    /// Has no enabled flag here, unlike Unity's Behaviour, so a behaviour can only be switched off
    /// through its GameObject.
    /// </summary>
    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awake, m_started;

        /// <summary>Calls the named method of this behaviour after the delay, if it still lives then.</summary>
        public void Invoke(string methodName, float time) =>
            EngineLoop.Invokes.Add((this, methodName, Time.timeAsDouble + time));
    }

    public class Transform : Component
    {
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        // World pose, worked out again after a change here or above.
        [NonSerialized] bool m_dirty = true;
        [NonSerialized] Vector3 m_position, m_lossyScale;
        [NonSerialized] Quaternion m_rotation;

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int i) => m_children[i];

        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; Dirty(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; Dirty(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; Dirty(); } }
        public Vector3 position { get { Refresh(); return m_position; } set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        public Quaternion rotation { get { Refresh(); return m_rotation; } set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        public Vector3 lossyScale { get { Refresh(); return m_lossyScale; } }
        public Vector3 forward => rotation * Vector3.forward;

        void Dirty()
        {
            if (m_dirty) return;
            m_dirty = true;
            foreach (var c in m_children) c.Dirty();
        }

        void Refresh()
        {
            if (!m_dirty) return;
            if (m_parent == null) { m_position = m_localPosition; m_rotation = m_localRotation; m_lossyScale = m_localScale; }
            else
            {
                m_position = m_parent.TransformPoint(m_localPosition);
                m_rotation = m_parent.rotation * m_localRotation;
                m_lossyScale = Vector3.Scale(m_parent.lossyScale, m_localScale);
            }
            m_dirty = false;
        }

        public Vector3 TransformPoint(Vector3 p) { Refresh(); return m_position + m_rotation * Vector3.Scale(m_lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(rotation) * (p - m_position);
            return new Vector3(l.x / m_lossyScale.x, l.y / m_lossyScale.y, l.z / m_lossyScale.z);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var l = Quaternion.Inverse(rotation) * v;
            return new Vector3(l.x / m_lossyScale.x, l.y / m_lossyScale.y, l.z / m_lossyScale.z);
        }

        /// <summary>A direct child of that name.</summary>
        public Transform Find(string n) => m_children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else EngineLoop.s_roots.Remove(gameObject);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (!gameObject.m_destroyed) EngineLoop.s_roots.Add(gameObject);
            Dirty();
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ws.x / ps.x, ws.y / ps.y, ws.z / ps.z);
            }
            if (!wasActive && gameObject.activeInHierarchy) EngineLoop.WakeTree(gameObject);
        }
    }
}
