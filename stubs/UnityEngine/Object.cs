// Stand-in for the Unity engine's Object base class, ScriptableObject, Instantiate/Destroy and the script attributes (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        static int s_nextId;
        internal readonly int _id = ++s_nextId;
        internal bool _destroyed, _destroyQueued;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;

        internal void ThrowIfDestroyed()
        {
            if (_destroyed)
                throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
        }

        // A destroyed object compares equal to null, as in the engine.
        static bool IsNull(Object o) => (object)o == null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override int GetHashCode() => _id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        // ---- Destroy / DontDestroyOnLoad / Find ----
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj._destroyQueued) return;
            GameObject go = obj as GameObject ?? (obj as Component)?._go;
            if (go != null && go.IsAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + go.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
            obj._destroyQueued = true;
            Engine.PendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?._go;
            if (IsNull(go)) return;
            if (go._transform._parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go._dontDestroy = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.Objects.ToArray())
            {
                if (go._destroyed || go.IsAsset) continue;
                if (!go.activeInHierarchy) continue;
                if (go is T g) { list.Add(g); continue; }
                foreach (var c in go._components) if (c is T t && !c._destroyed) list.Add(t);
            }
            if (sortMode == FindObjectsSortMode.InstanceID) list.Sort((a, b) => a._id.CompareTo(b._id));
            return list.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here, so the new instance gets no Awake or OnEnable call,
        /// whereas Unity's CreateInstance calls both.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    // Copies a GameObject hierarchy (or a ScriptableObject) with its serialized fields, as the engine's
    // Instantiate does: references into the copied hierarchy are remapped to the copies, the rest are shared.
    static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                var so = (Object)Activator.CreateInstance(original.GetType(), true);
                so.name = original.name + "(Clone)";
                map[original] = so;
                CopyFields(original, so, map);
                return so;
            }
            GameObject src = original as GameObject ?? ((Component)original)._go;
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (o, c) in pairs) CopyFields(o, c, map);

            Transform t = root._transform;
            if (pos.HasValue)
            {
                if (parent != null) t.SetParent(parent, false, false);
                t.position = pos.Value;
                t.rotation = rot.Value;
            }
            else if (parent != null)
            {
                t.SetParent(parent, false, false);
                if (worldStays) { t.position = src._transform.position; t.rotation = src._transform.rotation; }
            }
            else if (src._transform._parent != null)
            {
                t.position = src._transform.position;
                t.rotation = src._transform.rotation;
            }
            Engine.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src._transform is RectTransform);
            go.layer = src.layer;
            go.tag = src.tag;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src._transform] = go._transform;
            go._transform.CopyLocalFrom(src._transform);
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src._transform._children.ToArray())
            {
                if (child._go._destroyed) continue;
                var cgo = CloneTree(child._go, map, pairs);
                cgo._transform._parent = go._transform;
                go._transform._children.Add(cgo._transform);
            }
            return go;
        }

        static bool IsStub(Type t) => t.Assembly == StubAssembly;

        // Fields the engine would serialize: public or [SerializeField], not readonly, not [NonSerialized];
        // for the stand-in's own component types every field (their state stands for native data).
        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                     && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (!IsStub(t) && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                        list.Add(f);
                    }
                }
                return s_fields[type] = list.ToArray();
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
            foreach (var f in SerializedFields(from.GetType()))
            {
                object v = CopyValue(f.GetValue(from), map, depth);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null value stays null in the copy, whereas Unity's serializer has no null for
            // fields of a custom [Serializable] class type and gives the copy a fresh default
            // instance there.
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is UnityEventBase ev) return ev.CloneRemapped(map);
            if (t.IsValueType && IsStub(t)) return v;
            if (depth > 10) return Skip;
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), map, depth + 1); if (e != Skip) na.SetValue(e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = CopyValue(item, map, depth + 1); nl.Add(e == Skip ? null : e); }
                return nl;
            }
            bool serializable = t.IsDefined(typeof(SerializableAttribute), false);
            if (!serializable || t.IsAbstract) return Skip;
            if (t.IsValueType)
            {
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            object inst = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, inst, map, depth + 1);
            return inst;
        }
    }

    // ---- Script attributes ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    /// <summary>
    /// The item name is dropped here, whereas Unity's ContextMenu keeps it in its menuItem field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
