// Stand-in for the Unity engine's GameObject, Component, Behaviour, MonoBehaviour and coroutine types (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform _transform;
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _dontDestroy, _isPrefab;

        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            _transform = rectTransform ? new RectTransform() : new Transform();
            _transform._go = this;
            _components.Add(_transform);
            Engine.Objects.Add(this);
        }

        public Transform transform { get { ThrowIfDestroyed(); return _transform; } }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent == null || _transform._parent._go.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        internal bool IsAsset
        {
            get { var t = _transform; while (t._parent != null) t = t._parent; return t._go._isPrefab; }
        }

        public void SetActive(bool value)
        {
            ThrowIfDestroyed();
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was && !now) Engine.Deactivate(this);
            else if (!was && now) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            ThrowIfDestroyed();
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (!(_transform is RectTransform)) ReplaceTransform();
                return _transform;
            }
            if (type == typeof(Transform) || type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"AddComponent failed: '{type.Name}' cannot be added to '{name}'.");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) Engine.WakeAdded(mb);
            return c;
        }

        internal void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            Engine.Register(c);
        }

        // AddComponent<RectTransform>() swaps the plain Transform for a RectTransform in place.
        void ReplaceTransform()
        {
            var old = _transform;
            var rt = new RectTransform { _go = this };
            rt.CopyLocalFrom(old);
            rt._parent = old._parent;
            rt._children = old._children;
            foreach (var ch in rt._children) ch._parent = rt;
            if (old._parent != null) old._parent._children[Engine.IndexOfRef(old._parent._children, old)] = rt;
            _components[0] = rt;
            _transform = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            ThrowIfDestroyed();
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            ThrowIfDestroyed();
            foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            ThrowIfDestroyed();
            var list = new List<T>();
            foreach (var c in _components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive, true);
            return all.Count > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive, false).ToArray();

        List<T> GetComponentsInChildren<T>(bool includeInactive, bool firstOnly)
        {
            ThrowIfDestroyed();
            var list = new List<T>();
            void Visit(GameObject go, bool self)
            {
                if (!self && !includeInactive && !go.activeInHierarchy) return;
                foreach (var c in go._components) { if (c is T t) { list.Add(t); if (firstOnly) return; } }
                foreach (var ch in go._transform._children) { if (firstOnly && list.Count > 0) return; Visit(ch._go, false); }
            }
            Visit(this, true);
            return list;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            ThrowIfDestroyed();
            var list = new List<T>();
            for (var t = _transform; t != null; t = t._parent)
            {
                if (t != _transform && !includeInactive && !t._go.activeInHierarchy) continue;
                foreach (var c in t._go._components) if (c is T x) list.Add(x);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Matches the whole name only; Unity also reads a name containing '/' as a path down
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.HierarchyOrder())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject { get { ThrowIfDestroyed(); return _go; } }
        public Transform transform { get { ThrowIfDestroyed(); return _go._transform; } }
        public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
        public string tag { get => _go.tag; set => _go.tag = value; }
        public bool CompareTag(string tag) => _go.tag == tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        // What this component shows on screen, for Engine.ScreenDump (null: draws nothing).
        protected internal virtual string ScreenText() => null;
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => _enabled && !_destroyed && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _onEnabled, _started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine._owner == this) routine._done = true; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done;
        internal int _resumeFrame;
        internal double _resumeTime = double.NegativeInfinity;
        internal Coroutine _waitingOn;
        internal List<Coroutine> _waiters;
        internal Coroutine() { }
    }
}
