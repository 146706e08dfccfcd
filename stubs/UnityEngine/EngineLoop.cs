// Stand-in for the Unity engine: the player loop. It keeps the scene's root objects and runs
// frames: Awake when a component joins an active object, Start before its first Update, Update each
// frame, Invoke by name, coroutines, end-of-frame waits and Destroy at the end of the frame.
// The host and the tests drive it with Step, Run and RunUntil.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every Step called without a time advances the clock by this fixed thirtieth of a second,
        /// and Run turns seconds into frames with it. Unity instead measures the real length of
        /// each frame.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeState> _invokes = new List<InvokeState>();
        static readonly List<(Object obj, float due)> _toDestroy = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> _mainThread = new ConcurrentQueue<Action>();

        /// <summary>Exceptions thrown by game code during messages, coroutines and callbacks.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Runs once a frame after the coroutines, with the scaled and unscaled frame time (tweens).</summary>
        public static event Action<float, float> Updating;
        /// <summary>Raised by Reset, so stand-ins can drop what they keep.</summary>
        public static event Action Resetting;

        class InvokeState { public MonoBehaviour Owner; public string Method; public float Due; public int Frame; }

        public static void Step(float dt = FrameTime)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            while (_mainThread.TryDequeue(out var action)) Guard(action);

            foreach (var b in _behaviours.ToList())
                if (!b._started && !b._destroyed && b.isActiveAndEnabled)
                {
                    b._started = true;
                    if (Call(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            foreach (var b in _behaviours.ToList())
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, "Update");

            foreach (var inv in _invokes.ToList())
            {
                if (inv.Owner == null) { _invokes.Remove(inv); continue; }
                if (Time.time < inv.Due || Time.frameCount <= inv.Frame) continue;
                _invokes.Remove(inv);
                var m = Messages.Find(inv.Owner.GetType(), inv.Method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.Owner.GetType().Name + "." + inv.Method + " couldn't be called.");
                else Messages.Run(inv.Owner, m, null);
            }

            ResumeCoroutines(false);
            Guard(() => Updating?.Invoke(Time.deltaTime, Time.unscaledDeltaTime));
            foreach (var b in _behaviours.ToList())
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, "LateUpdate");
            // Coroutines waiting on WaitForEndOfFrame resume here, straight after LateUpdate,
            // because nothing is rendered. In Unity they resume only after the frame has been
            // rendered.
            ResumeCoroutines(true);

            // Objects due for destruction are removed only after the end-of-frame coroutines, so
            // those coroutines can still see them. Unity finishes destruction after the Update
            // loop and before rendering, which is before end-of-frame waits resume.
            foreach (var item in _toDestroy.ToList())
                if (item.due <= Time.time) { _toDestroy.Remove(item); DestroyNow(item.obj); }
            _behaviours.RemoveAll(b => b._destroyed);
            PlayerPrefs.Flush();
        }

        /// <summary>Runs frames for that many seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames until the condition holds; false when it still fails after maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(Math.Max(maxSeconds, 5f));
            for (float t = 0; t <= maxSeconds || DateTime.UtcNow < deadline; t += FrameTime)
            {
                if (condition()) return true;
                Step();
                if (t > maxSeconds) System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>Destroys every object and forgets every pending call, as a fresh player would start.</summary>
        public static void Reset()
        {
            foreach (var go in _roots.ToList()) DestroyNow(go);
            _roots.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _toDestroy.Clear();
            while (_mainThread.TryDequeue(out _)) { }
            Errors.Clear();
            _quitting = false;
            Time.Reset();
            Resetting?.Invoke();
        }

        /// <summary>The player is closing: every behaviour hears OnApplicationQuit, once.</summary>
        public static void Quit()
        {
            if (_quitting) return;
            _quitting = true;
            foreach (var b in _behaviours.ToList()) if (!b._destroyed) Call(b, "OnApplicationQuit");
        }
        static bool _quitting;

        /// <summary>Queues work from another thread to run at the start of the next frame.</summary>
        public static void RunOnMainThread(Action action) { _mainThread.Enqueue(action); }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }
        static void Guard(Action a) { try { a(); } catch (Exception e) { Report(e); } }

        // ---- scene -------------------------------------------------------------------------
        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }
        public static IReadOnlyList<GameObject> Roots { get { return _roots.Where(r => r._inScene && !r._destroyed).ToList(); } }

        public static IEnumerable<GameObject> AllActive()
        {
            foreach (var r in Roots)
                foreach (var g in Walk(r)) yield return g;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (!go.activeInHierarchy) yield break;
            yield return go;
            foreach (Transform c in go.transform)
                foreach (var g in Walk(c.gameObject)) yield return g;
        }

        internal static IEnumerable<Component> ActiveComponents(Type type)
        {
            return AllActive().SelectMany(g => g._components).Where(c => !c._destroyed && type.IsInstanceOfType(c)
                && (!(c is Behaviour b) || b.enabled));
        }

        internal static GameObject Find(string name)
        {
            // The leading slash is trimmed, so "/A/B" can match an active A at any depth. In Unity
            // a leading slash limits the search to root objects.
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in AllActive())
            {
                if (g.name != parts[0]) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>Destroys the roots that were not kept with DontDestroyOnLoad (a single scene load).</summary>
        internal static void UnloadScene()
        {
            foreach (var go in Roots.Where(r => !r._persistent).ToList()) DestroyNow(go);
        }

        // ---- lifecycle ---------------------------------------------------------------------
        internal static object Call(MonoBehaviour b, string message)
        {
            var m = Messages.Find(b.GetType(), message, 0);
            return m == null ? null : Messages.Run(b, m, null);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                _behaviours.Add(b);
                Call(b, "Awake");
            }
            if (b.enabled && !b._destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go._components.ToList()) Wake(c);
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            if (!go._activeSelf) return;
            foreach (var b in go._components.OfType<MonoBehaviour>().ToList())
                if (b._awoken && b.enabled && !b._destroyed) Call(b, "OnDisable");
            _coroutines.RemoveAll(c => c.Owner != null && c.Owner.gameObject == go);
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activate(go);
            else if (!now && wasActive)
            {
                bool self = go._activeSelf;
                go._activeSelf = true;
                Deactivate(go);
                go._activeSelf = self;
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            _toDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go._components.ToList()) DestroyComponent(c, active);
                go.transform.DetachForDestroy();
                _roots.Remove(go);
                go._destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject != null && c.gameObject.activeInHierarchy);
                c.gameObject?._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b && b._awoken)
            {
                if (active && b.enabled) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            c._destroyed = true;
            _coroutines.RemoveAll(co => co.Owner == c);
            _invokes.RemoveAll(i => i.Owner == c);
        }

        // ---- Invoke --------------------------------------------------------------------------
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            _invokes.Add(new InvokeState { Owner = owner, Method = method, Due = Time.time + delay, Frame = Time.frameCount });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invokes.Any(i => i.Owner == owner && i.Method == method);
        }

        // ---- coroutines ------------------------------------------------------------------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in _coroutines.Where(c => c.Owner == owner && which(c)).ToList()) { c.Done = true; _coroutines.Remove(c); }
        }

        static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.Stack.Count == 0) { co.Done = true; _coroutines.Remove(co); return; }
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); co.Done = true; _coroutines.Remove(co); return; }
                if (!moved) { co.Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                co.Wait = y;
                co.Frame = Time.frameCount;
                if (y is WaitForSeconds w) co.WakeTime = Time.time + w.m_Seconds;
                else if (y is WaitForSecondsRealtime r) co.WakeTime = Time.unscaledTime + r.waitTime;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co.Done || !_coroutines.Contains(co)) continue;
                if (co.Owner == null || !co.Owner.gameObject.activeInHierarchy) { _coroutines.Remove(co); continue; }
                bool ready;
                var wait = co.Wait;
                if (wait is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || Time.frameCount <= co.Frame) ready = false;
                else if (wait is WaitForSeconds) ready = Time.time >= co.WakeTime;
                else if (wait is WaitForSecondsRealtime) ready = Time.unscaledTime >= co.WakeTime;
                else if (wait is Coroutine other) ready = other.Done;
                else if (wait is AsyncOperation op) ready = op.isDone;
                else if (wait is CustomYieldInstruction custom) ready = !custom.keepWaiting;
                else ready = true;
                if (ready) Advance(co);
            }
        }
    }
}
