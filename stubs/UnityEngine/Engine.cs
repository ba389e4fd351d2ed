// Stand-in for Unity's player loop: not Unity. The host or a test drives it frame by frame
// (Engine.Step / Engine.Run), in real time or as fast as it likes; it calls the scripts'
// lifecycle messages by name, runs coroutines and Invoke calls, and destroys at frame end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Scheduled> scheduled = new List<Scheduled>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        /// <summary>The folder under which Application's paths and PlayerPrefs live.</summary>
        public static string RuntimeFolder { get; private set; } = Path.Combine(Path.GetTempPath(), "gamecenter-runtime");
        /// <summary>Set by Application.Quit; the host ends its loop when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Builds the scene of that name (or build index as text); set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Runs on the main thread at the start of the next frame (for the host's typed lines).</summary>
        public static readonly Queue<Action> MainThread = new Queue<Action>();

        /// <summary>Drops every object and timer and starts a fresh clock under the given folder.</summary>
        public static void Reset(string runtimeFolder = null)
        {
            if (runtimeFolder != null) RuntimeFolder = runtimeFolder;
            Directory.CreateDirectory(RuntimeFolder);
            // As Unity's: async continuations come back on the player loop's thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (var go in objects.ToArray()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); pendingDestroy.Clear(); routines.Clear(); scheduled.Clear();
            lock (MainThread) MainThread.Clear();
            Time.Reset();
            fixedAccumulator = 0;
            QuitRequested = false;
            Input.Reset();
            Resources.Reset();
            ScreenHelper.Reset();
            PlayerPrefs.Load();
        }

        internal static IEnumerable<Object> AllObjects()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed) continue;
                yield return go;
                foreach (var c in go.components.ToArray()) if (!c.destroyed) yield return c;
            }
        }
        public static GameObject[] RootObjects() { return Roots().ToArray(); }
        internal static IEnumerable<GameObject> Roots() { return objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray(); }
        internal static void Register(GameObject go) { objects.Add(go); }

        // ---- lifecycle ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, name)] = m;
                return m;
            }
        }

        internal static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message whose method returns an enumerator is run as a coroutine here, Awake
                // and Update included. Unity starts coroutines from messages only for some of
                // them, such as Start.
                if (result is IEnumerator e && name != "GetEnumerator") return StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        internal static void Added(Component c)
        {
            foreach (RequireComponent rc in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1 })
                    if (t != null && c.gameObject.GetComponent(t) == null) c.gameObject.AddComponent(t);
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(mb); else Sleep(mb);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (now && mb.gameObject.activeInHierarchy) Wake(mb);
                else if (!now)
                {
                    Sleep(mb);
                    StopCoroutines(mb);
                }
            }
        }

        /// <summary>
        /// The body is empty, so a change of parent sends no message and neither wakes nor sleeps
        /// any behaviour. Unity sends OnTransformParentChanged, and it enables or disables
        /// behaviours whose active state in the hierarchy changes with the move.
        /// </summary>
        internal static void Reparented(GameObject go, bool isRoot) { }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the object's tree is marked even when the target is a child. Unity's
            // DontDestroyOnLoad logs a warning for a non-root object and keeps only root objects.
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (a scene change).</summary>
        public static void UnloadScene()
        {
            foreach (var go in Roots().Where(g => !g.keep).ToArray()) DestroyNow(go);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.destroyed = true;
                go.transform.destroyed = true;
                go.transform.parentT?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    StopCoroutines(mb);
                    CancelInvoke(mb, null);
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go) return CloneTree(go, parent);
            if (original is Component c) return CloneTree(c.gameObject, parent).GetComponent(c.GetType());
            var copy = original.CloneShallow();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyObjects(source, map);
            foreach (var pair in map.ToArray()) if (pair.Value is Component c) Repoint(c, map);
            copy.name = source.name + "(Clone)";
            copy.transform.parentT = parent;
            parent?.children.Add(copy.transform);
            // Awake/OnEnable as Unity does: after the whole tree exists.
            if (copy.activeInHierarchy)
                foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>(false)) Wake(mb);
            return copy;
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = go;
            go.components.Clear();
            foreach (var c in source.components)
            {
                var cc = (Component)c.CloneShallow();
                cc.gameObject = go;
                if (cc is MonoBehaviour mb) { mb.awoken = false; mb.hasStarted = false; mb.onEnabled = false; }
                if (cc is Transform t)
                {
                    t.parentT = null;
                    typeof(Transform).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, new List<Transform>());
                }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                var cg = CopyObjects(child.gameObject, map);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static void Repoint(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.Name == "children" || f.Name == "parentT") continue;
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    else if (v is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var na = (Array)arr.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out var m)) na.SetValue(m, i);
                        f.SetValue(c, na);
                    }
                    else if (v is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        var nl = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                        f.SetValue(c, nl);
                    }
                    else if (v != null && f.FieldType.IsClass && !(v is Object) && !(v is string) && !(v is Delegate) && !(v is Array)
                        && f.FieldType.GetCustomAttribute<SerializableAttribute>() != null)
                    {
                        f.SetValue(c, v);
                    }
                }
            }
        }

        // ---- coroutines ----
        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waiting;
            public float until;
            public bool done;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var r = new Routine { owner = owner, root = routine };
            r.handle = new Coroutine(r);
            r.stack.Push(routine);
            Advance(r);
            if (!r.done) routines.Add(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c, IEnumerator e)
        {
            foreach (var r in routines.Where(r => r.owner == (object)owner && (r.handle == c || r.root == e))) r.done = true;
        }
        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            // The name is matched against the compiler-made type name of the root enumerator, so
            // this stops coroutines however they were started. Unity's StopCoroutine(string) stops
            // only those started with StartCoroutine(string).
            foreach (var r in routines.Where(r => r.owner == (object)owner && r.root.GetType().Name.Contains("<" + name + ">"))) r.done = true;
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines.Where(r => r.owner == (object)owner)) r.done = true;
        }

        static bool Ready(Routine r, bool endOfFrame)
        {
            switch (r.waiting)
            {
                case null: return !endOfFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= r.until;
                case WaitForSecondsRealtime _: return !endOfFrame && Time.realtimeSinceStartup >= r.until;
                case Coroutine c: return !endOfFrame && c.routine.done;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case AsyncOperation a: return !endOfFrame && a.isDone;
                // Yielding a Task waits here until the task completes. Unity's coroutines give a
                // Task no special meaning and resume it after one frame, as with any other object.
                case System.Threading.Tasks.Task t: return !endOfFrame && t.IsCompleted;
                default: return !endOfFrame;
            }
        }

        static void Advance(Routine r)
        {
            r.waiting = null;
            while (!r.done)
            {
                if (r.stack.Count == 0) { r.done = true; return; }
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); r.done = true; return; }
                if (!more) { r.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.waiting = y;
                if (y is WaitForSeconds w) r.until = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime wr) r.until = Time.realtimeSinceStartup + wr.waitTime;
                if (Ready(r, false) && (y is Coroutine || y is AsyncOperation || y is CustomYieldInstruction)) continue;
                return;
            }
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var r in routines.ToArray())
            {
                if (r.done) continue;
                if (r.owner.destroyed) { r.done = true; continue; }
                if (Ready(r, endOfFrame)) Advance(r);
            }
            routines.RemoveAll(r => r.done);
        }

        // ---- Invoke ----
        sealed class Scheduled { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        internal static void Schedule(MonoBehaviour mb, string method, float delay, float repeat)
        {
            scheduled.Add(new Scheduled { owner = mb, method = method, at = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            scheduled.RemoveAll(s => s.owner == (object)mb && (method == null || s.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return scheduled.Any(s => s.owner == (object)mb && s.method == method);
        }

        // ---- the frame ----
        static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
                .Where(m => !m.destroyed && m.enabled && m.gameObject.activeInHierarchy).ToArray();
        }

        static void Starts()
        {
            foreach (var mb in Live()) if (!mb.hasStarted) { mb.hasStarted = true; Call(mb, "Start"); }
        }

        /// <summary>Runs one frame of dt seconds (game time scaled by Time.timeScale).</summary>
        public static void Step(float dt)
        {
            while (true)
            {
                Action a = null;
                lock (MainThread) if (MainThread.Count > 0) a = MainThread.Dequeue();
                if (a == null) break;
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            Input.BeginFrame();
            Starts();
            // The whole dt is used. Unity caps a frame's delta at Time.maximumDeltaTime, which
            // also bounds the number of FixedUpdate calls per frame. Here a long frame runs every
            // fixed step it covers: dt 1 with fixedDeltaTime 0.02 gives 50 FixedUpdate calls in
            // one Step.
            Time.Advance(dt);
            fixedAccumulator += dt * Time.timeScale;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (var mb in Live()) if (mb.hasStarted) Call(mb, "FixedUpdate");
                Time.inFixedStep = false;
            }
            Starts();
            foreach (var mb in Live()) if (mb.hasStarted) Call(mb, "Update");
            foreach (var s in scheduled.ToArray())
            {
                if (s.at > Time.time || !scheduled.Contains(s)) continue;
                if (s.repeat > 0) s.at += s.repeat; else scheduled.Remove(s);
                if (s.owner.destroyed) { scheduled.Remove(s); continue; }
                Call(s.owner, s.method);
            }
            RunRoutines(false);
            foreach (var mb in Live()) if (mb.hasStarted) Call(mb, "LateUpdate");
            RunRoutines(true);
            foreach (var p in pendingDestroy.ToArray())
            {
                if (p.at > Time.time) continue;
                pendingDestroy.Remove(p);
                DestroyNow(p.obj);
            }
            Time.frameCount++;
        }

        /// <summary>Runs frames of dt until the given game seconds have passed, or until quit.</summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            var end = Time.unscaledTime + seconds - 1e-4f;
            while (Time.unscaledTime < end && !QuitRequested) Step(dt);
        }

        /// <summary>Steps frames until the condition holds or the game seconds run out; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds, float dt = 0.02f)
        {
            var end = Time.unscaledTime + seconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Step(dt);
            }
            return true;
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour (Application.Quit).</summary>
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var go in objects.ToArray())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationQuit");
        }
    }

    /// <summary>Posts work to the next frame, as Unity's synchronization context does.</summary>
    sealed class LoopContext : System.Threading.SynchronizationContext
    {
        public override void Post(System.Threading.SendOrPostCallback d, object state)
        {
            lock (Engine.MainThread) Engine.MainThread.Enqueue(() => d(state));
        }
        public override System.Threading.SynchronizationContext CreateCopy() { return this; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Engine.Routine routine;
        internal Coroutine(Engine.Routine r) { routine = r; }
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        readonly float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress is only ever 0 or 1 here, while Unity reports values in between as an operation
        /// proceeds.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// A plain field that nothing reads here. In Unity, priority is a property that orders
        /// pending asynchronous operations.
        /// </summary>
        public int priority;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one or two required types are held. Unity's RequireComponent also has a three-type
        /// constructor, and a script using it will not build against this class.
        /// </summary>
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        internal static bool inFixedStep;
        static float frameDelta;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        /// <summary>The loop's unscaled clock, so real-time waits run at simulated speed too.</summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Reset() { time = unscaledTime = fixedTime = frameDelta = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            frameDelta = dt * timeScale; time += frameDelta;
        }
    }
}
