// Stand-in for the Unity engine's player loop: the host's entry points (scenes, frames, reset, screen dump) and script messages (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's player loop for a host that boots a named scene, steps or advances frames,
    /// resets all state and prints what the screen shows. Scenes are builder delegates registered
    /// by name. Loading one destroys the root objects not marked to persist, runs the builder with
    /// script messages held back, then wakes the new behaviours. Each Step first runs fixed steps
    /// until fixed time catches up with frame time, then Start, Update, coroutines, the Updating
    /// event, LateUpdate, queued destroys and any pending scene load. Unlike Unity, which measures
    /// real time, every frame here lasts exactly FrameTime, one sixtieth of a second.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        const int Seed = 12345;

        // Set by Application.Quit; the host reads it and stops.
        public static bool QuitRequested { get; set; }
        public static event Action Updating;
        public static event Action FrameEnded;
        public static event Action Resetting;

        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static string ActiveScene = "", PendingScene;
        // Messages run only once booted and never while a scene builder runs (Awake/OnEnable follow the build).
        static bool s_running, s_building;

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        public static GameObject CreatePrefab(string name) => new GameObject(name) { _isPrefab = true };

        public static void Boot(string firstScene)
        {
            s_running = true;
            // The generator gets the same fixed seed at each boot and reset, so runs repeat
            // exactly; Unity seeds it differently at each start.
            Random.InitState(Seed);
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadSceneNow(firstScene);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    RunStarts();
                    foreach (var mb in Behaviours.ToArray()) if (mb._onEnabled && mb._started && !mb._destroyed) Call(mb, Msg.FixedUpdate);
                    Physics2D.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.s_inFixedStep = false; }
            }
            RunStarts();
            foreach (var mb in Behaviours.ToArray()) if (mb._onEnabled && mb._started && !mb._destroyed) Call(mb, Msg.Update);
            RunCoroutines();
            Raise(Updating);
            foreach (var mb in Behaviours.ToArray()) if (mb._onEnabled && mb._started && !mb._destroyed) Call(mb, Msg.LateUpdate);
            ProcessDestroys();
            if (PendingScene != null) { string s = PendingScene; PendingScene = null; LoadSceneNow(s); }
            Raise(FrameEnded);
        }

        public static void Advance(float seconds)
        {
            double end = Time.s_unscaledTime + seconds;
            while (Time.s_unscaledTime + 1e-6 < end) Step();
        }

        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
                if (go._transform._parent == null && !go._destroyed) DestroyNow(go);
            ProcessDestroys();
            s_running = false;
            PendingScene = null;
            ActiveScene = "";
            Coroutines.Clear();
            Time.Reset();
            Random.InitState(Seed);
            QuitRequested = false;
            Physics2D.ResetState();
            Cursor.visible = true;
            Application.targetFrameRate = -1;
            lock (Debug.Lines) Debug.Lines.Clear();
            AudioSource.Played.Clear();
            Raise(Resetting);
        }

        // `scene <name> t=<time>` then `name @ (x, y): text; text` for each active object that draws, in hierarchy order.
        public static string ScreenDump()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format(CultureInfo.InvariantCulture, "scene {0} t={1:F2}", ActiveScene, Time.time));
            foreach (var go in HierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                var texts = new List<string>();
                foreach (var c in go._components)
                {
                    bool on = c is Behaviour b ? b._enabled : !(c is Renderer r) || r.enabled;
                    string text = on && !c._destroyed ? c.ScreenText() : null;
                    if (text != null) texts.Add(text);
                }
                if (texts.Count == 0) continue;
                Vector3 p = go._transform.position;
                sb.Append('\n').Append(string.Format(CultureInfo.InvariantCulture, "{0} @ ({1:F2}, {2:F2}): {3}", go.name, p.x, p.y, string.Join("; ", texts)));
            }
            return sb.ToString();
        }

        // ---------------- internals ----------------

        internal static IEnumerable<GameObject> HierarchyOrder()
        {
            var list = new List<GameObject>();
            void Visit(GameObject go) { list.Add(go); foreach (var ch in go._transform._children) Visit(ch._go); }
            foreach (var go in Objects) if (go._transform._parent == null && !go._destroyed && !go.IsAsset) Visit(go);
            return list;
        }

        internal static int IndexOfRef<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
            else if (c is Collider2D col) Physics2D.Colliders.Add(col);
            else if (c is Rigidbody2D rb) Physics2D.Bodies.Add(rb);
            else if (c is Camera cam) Camera.All.Add(cam);
        }

        static bool Live(GameObject go) => s_running && !s_building && !go._destroyed && !go.IsAsset;

        internal static void WakeAdded(MonoBehaviour mb) { if (Live(mb._go)) Wake(mb); }

        // The object just became active in the hierarchy (or was instantiated): Awake/OnEnable down its tree.
        internal static void Activate(GameObject go)
        {
            if (!Live(go)) return;
            void Visit(GameObject g)
            {
                if (g._destroyed || !g.activeInHierarchy) return;
                foreach (var c in g._components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
                foreach (var ch in g._transform._children.ToArray()) Visit(ch._go);
            }
            Visit(go);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed || !mb._go.activeInHierarchy) return;
            if (!mb._awoken) { mb._awoken = true; Call(mb, Msg.Awake); }
            if (mb._enabled && !mb._onEnabled && !mb._destroyed && mb._go.activeInHierarchy) { mb._onEnabled = true; Call(mb, Msg.OnEnable); }
        }

        // The object just became inactive in the hierarchy: OnDisable down its tree; its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                StopCoroutines(mb);
                if (mb._onEnabled) { mb._onEnabled = false; Call(mb, Msg.OnDisable); }
            }
            foreach (var ch in go._transform._children.ToArray()) if (!ch._go._destroyed) Deactivate(ch._go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb._enabled)
            {
                if (mb._awoken && !mb._onEnabled && !mb._destroyed && mb._go.activeInHierarchy && Live(mb._go)) { mb._onEnabled = true; Call(mb, Msg.OnEnable); }
            }
            else if (mb._onEnabled) { mb._onEnabled = false; Call(mb, Msg.OnDisable); }
        }

        internal static void SendTrigger(GameObject go, Collider2D other)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Call(mb, Msg.OnTriggerEnter2D, other);
        }

        static void RunStarts()
        {
            foreach (var mb in Behaviours.ToArray())
                if (!mb._started && mb._onEnabled && !mb._destroyed) { mb._started = true; Call(mb, Msg.Start); }
        }

        static void Raise(Action evt)
        {
            if (evt == null) return;
            foreach (Action a in evt.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner._go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine };
            Coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in Coroutines) if (ReferenceEquals(co._owner, mb)) co._done = true;
        }

        static void Resume(Coroutine co)
        {
            if (co._done) return;
            object yielded;
            try
            {
                if (!co._routine.MoveNext()) { Finish(co); return; }
                yielded = co._routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(co); return; }
            if (co._done) return;
            // Any yield other than WaitForSeconds, a Coroutine or an IEnumerator, including null,
            // resumes in the next frame's coroutine pass after Update. Unity resumes
            // WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after a fixed
            // step.
            co._resumeFrame = Time.frameCount + 1;
            co._resumeTime = double.NegativeInfinity;
            Coroutine wait = null;
            switch (yielded)
            {
                case WaitForSeconds w: co._resumeTime = Time.TimeD + w._seconds; break;
                case Coroutine c: wait = c; break;
                case IEnumerator e: wait = co._owner._go.activeInHierarchy ? StartCoroutine(co._owner, e) : null; break;
            }
            if (wait != null && !wait._done)
            {
                co._waitingOn = wait;
                (wait._waiters ??= new List<Coroutine>()).Add(co);
            }
        }

        // A finished coroutine lets the ones that yielded it go on at once.
        static void Finish(Coroutine co)
        {
            co._done = true;
            if (co._waiters == null) return;
            foreach (var w in co._waiters.ToArray())
                if (!w._done && ReferenceEquals(w._waitingOn, co)) { w._waitingOn = null; Resume(w); }
        }

        static void RunCoroutines()
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co._done || co._waitingOn != null || Time.frameCount < co._resumeFrame) continue;
                if (Time.TimeD + 1e-6 < co._resumeTime) continue;
                if (co._owner._destroyed || !co._owner._go.activeInHierarchy) { co._done = true; continue; }
                Resume(co);
            }
            Coroutines.RemoveAll(c => c._done);
        }

        // ---- destruction and scenes ----

        static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                var batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            Objects.RemoveAll(o => o._destroyed);
            Behaviours.RemoveAll(o => o._destroyed);
            Physics2D.Colliders.RemoveAll(o => o._destroyed);
            Physics2D.Bodies.RemoveAll(o => o._destroyed);
            Camera.All.RemoveAll(o => o._destroyed);
            Coroutines.RemoveAll(c => c._done);
        }

        // OnDisable then OnDestroy for the object and all its children (or the one component), then it is gone.
        static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var nodes = new List<GameObject>();
                void Collect(GameObject g) { nodes.Add(g); foreach (var ch in g._transform._children) Collect(ch._go); }
                Collect(go);
                foreach (var n in nodes)
                    foreach (var c in n._components.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            StopCoroutines(mb);
                            if (mb._onEnabled) { mb._onEnabled = false; Call(mb, Msg.OnDisable); }
                        }
                foreach (var n in nodes)
                {
                    foreach (var c in n._components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Call(mb, Msg.OnDestroy);
                        c._destroyed = true;
                    }
                    n._destroyed = true;
                }
                var parent = go._transform._parent;
                if (parent != null) { int i = IndexOfRef(parent._children, go._transform); if (i >= 0) parent._children.RemoveAt(i); }
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb._onEnabled) { mb._onEnabled = false; Call(mb, Msg.OnDisable); }
                    if (mb._awoken) Call(mb, Msg.OnDestroy);
                }
                comp._destroyed = true;
                int i = IndexOfRef(comp._go._components, comp);
                if (i >= 0) comp._go._components.RemoveAt(i);
            }
            else obj._destroyed = true;
        }

        static void LoadSceneNow(string name)
        {
            if (!s_scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            foreach (var go in Objects.ToArray())
                if (go._transform._parent == null && !go._destroyed && !go.IsAsset && !go._dontDestroy) DestroyNow(go);
            ProcessDestroys();
            ActiveScene = name;
            s_building = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = false; }
            foreach (var go in Objects.ToArray())
            {
                if (go._destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                foreach (var c in go._components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
            }
            SceneManager.RaiseLoaded(new Scene(name));
        }

        // ---- [RuntimeInitializeOnLoadMethod] ----

        static void RunInitializers(params RuntimeInitializeLoadType[] phases)
        {
            // Within one phase the methods run sorted by assembly, type and method name, in
            // ordinal order; Unity does not promise any order there.
            var methods = ScriptAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attr != null && x.m.GetParameters().Length == 0)
                .OrderBy(x => x.m.DeclaringType.Assembly.GetName().Name, StringComparer.Ordinal)
                .ThenBy(x => x.m.DeclaringType.FullName, StringComparer.Ordinal)
                .ThenBy(x => x.m.Name, StringComparer.Ordinal)
                .ToList();
            foreach (var phase in phases)
                foreach (var (m, attr) in methods)
                {
                    if (attr.loadType != phase) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
        }

        // Loaded assemblies and their references (scripts may not be loaded yet), keeping those built against the engine.
        static List<Assembly> ScriptAssemblies()
        {
            static bool Framework(string n) => n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal)
                || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit", StringComparison.Ordinal) || n.StartsWith("testhost", StringComparison.Ordinal);
            string engine = typeof(Engine).Assembly.GetName().Name;
            var seen = new Dictionary<string, Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic) continue;
                string n = a.GetName().Name;
                if (seen.ContainsKey(n) || Framework(n)) continue;
                seen[n] = a;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (Framework(r.Name) || seen.ContainsKey(r.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch { }
                }
            }
            return seen.Values.Where(a => a.GetName().Name == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine)).ToList();
        }

        // ---- script messages, found by name (private ones too) ----

        enum Msg { Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter2D }
        static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] MessagesOf(Type type)
        {
            if (s_messages.TryGetValue(type, out var found)) return found;
            var names = (Msg[])Enum.GetValues(typeof(Msg));
            var table = new MethodInfo[names.Length];
            foreach (var m in names)
            {
                var args = m == Msg.OnTriggerEnter2D ? new[] { typeof(Collider2D) } : Type.EmptyTypes;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && table[(int)m] == null; t = t.BaseType)
                    table[(int)m] = t.GetMethod(m.ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
            }
            return s_messages[type] = table;
        }

        // An exception from a message is logged and the frame goes on.
        static void Call(MonoBehaviour mb, Msg msg, object arg = null)
        {
            var mi = MessagesOf(mb.GetType())[(int)msg];
            if (mi == null) return;
            try
            {
                object result = mi.Invoke(mb, arg == null ? null : new[] { arg });
                if (msg == Msg.Start && result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
