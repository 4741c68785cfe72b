// Stand-in for the Unity engine: the player loop. It keeps the scene's objects, calls the message
// methods (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) found by
// name on the game's classes, runs coroutines, destroys at the end of the frame and advances time
// by a fixed step per frame, so runs are repeatable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static List<Action> _posted = new List<Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Seconds of game time one frame takes (before timeScale).</summary>
        public static float Step = 0.02f;

        /// <summary>While a scene is being laid out, no Awake or OnEnable runs.</summary>
        public static bool Loading { get; private set; }

        /// <summary>Empties the scene, the coroutines and the clocks (for a new run in the same process).</summary>
        public static void Reset()
        {
            foreach (var go in _roots.ToList())
            {
                DestroyNow(go);
            }
            _roots.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _posted.Clear();
            Loading = false;
            Time.Reset();
        }

        public static void BeginSceneLoad()
        {
            Loading = true;
        }

        /// <summary>
        /// Ends the scene load: the scene context runs first (it installs and injects), then every
        /// scene object gets Awake and OnEnable.
        /// </summary>
        public static void EndSceneLoad(Action sceneContext)
        {
            sceneContext?.Invoke();
            Loading = false;
            foreach (var go in _roots.ToList())
            {
                Refresh(go);
            }
        }

        /// <summary>Runs an action at the start of the next frame (a stand-in answering as a network would).</summary>
        public static void Post(Action action)
        {
            _posted.Add(action);
        }

        public static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            // Every frame advances game and real time by the same fixed Step, whatever the wall
            // clock does; in Unity frame time is measured.
            Time.Advance(Step);
            Input.NextFrame();
            var answers = _posted;
            _posted = new List<Action>();
            answers.ForEach(a => a());
            runStarts();
            // FixedUpdate and the physics step run exactly once per frame while time runs; Unity
            // runs them as many times, possibly zero, as fixed steps fit into the elapsed time.
            if (Time.timeScale > 0)
            {
                foreach (var b in liveBehaviours())
                {
                    Invoke(b, "FixedUpdate", null, false);
                }
                Physics2D.Step(Time.fixedDeltaTime);
            }
            runStarts();
            foreach (var b in liveBehaviours())
            {
                if (b.started)
                {
                    Invoke(b, "Update", null, false);
                }
            }
            resumeCoroutines(false);
            foreach (var b in liveBehaviours())
            {
                if (b.started)
                {
                    Invoke(b, "LateUpdate", null, false);
                }
            }
            resumeCoroutines(true);
            FlushDestroyed();
        }

        internal static void AddRoot(GameObject go)
        {
            if (!_roots.Contains(go))
            {
                _roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            _roots.Remove(go);
        }

        /// <summary>Every scene object, depth first; only those active in the hierarchy unless asked.</summary>
        public static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            foreach (var root in _roots.ToList())
            {
                foreach (var go in walk(root.transform, includeInactive))
                {
                    yield return go;
                }
            }
        }

        private static IEnumerable<GameObject> walk(Transform t, bool includeInactive)
        {
            if (t.destroyed || (!includeInactive && !t.gameObject.activeSelf))
            {
                yield break;
            }
            yield return t.gameObject;
            foreach (var child in t.children.ToList())
            {
                foreach (var go in walk(child, includeInactive))
                {
                    yield return go;
                }
            }
        }

        private static List<MonoBehaviour> liveBehaviours()
        {
            return SceneObjects(false).SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(b => b.liveEnabled).ToList();
        }

        private static void runStarts()
        {
            for (var pass = 0; pass < 10; pass++)
            {
                var pending = liveBehaviours().Where(b => !b.started).ToList();
                if (pending.Count == 0)
                {
                    return;
                }
                foreach (var b in pending)
                {
                    if (b.started || !b.liveEnabled)
                    {
                        continue;
                    }
                    b.started = true;
                    Invoke(b, "Start", null, false);
                }
            }
        }

        /// <summary>
        /// Brings the behaviours of a hierarchy in line with its state: Awake the first time an
        /// object is active in the scene, OnEnable / OnDisable as it becomes live or stops being live.
        /// </summary>
        internal static void Refresh(GameObject go, bool withChildren = true)
        {
            if (go.destroyed)
            {
                return;
            }
            var live = go.inScene && !Loading && go.activeInHierarchy;
            foreach (var b in go.GetComponents<MonoBehaviour>())
            {
                if (live && !b.awoken)
                {
                    b.awoken = true;
                    Invoke(b, "Awake", null, false);
                }
                var shouldEnable = live && b.enabled && !b.destroyed && go.activeInHierarchy;
                if (shouldEnable && !b.liveEnabled)
                {
                    b.liveEnabled = true;
                    Invoke(b, "OnEnable", null, false);
                }
                else if (!shouldEnable && b.liveEnabled)
                {
                    b.liveEnabled = false;
                    Invoke(b, "OnDisable", null, false);
                }
            }
            if (!go.activeInHierarchy)
            {
                _coroutines.RemoveAll(c => c.owner.gameObjectRef == go);
            }
            if (withChildren)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    Refresh(child.gameObject);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !_pendingDestroy.Contains(obj))
            {
                _pendingDestroy.Add(obj);
            }
        }

        internal static bool DestroyPending(GameObject go)
        {
            return _pendingDestroy.Contains(go);
        }

        public static void FlushDestroyed()
        {
            while (_pendingDestroy.Count > 0)
            {
                var obj = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    if (!(c is Transform))
                    {
                        destroyComponent(c);
                    }
                }
                if (go.transform.parentRef != null)
                {
                    go.transform.parentRef.children.Remove(go.transform);
                }
                _roots.Remove(go);
                go.transform.destroyed = true;
                go.destroyed = true;
                return;
            }
            var component = obj as Component;
            if (component != null && !(component is Transform))
            {
                destroyComponent(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void destroyComponent(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.liveEnabled)
                {
                    b.liveEnabled = false;
                    Invoke(b, "OnDisable", null, false);
                }
                _coroutines.RemoveAll(r => r.owner == b);
                if (b.awoken)
                {
                    Invoke(b, "OnDestroy", null, false);
                }
            }
            c.gameObjectRef.components.Remove(c);
            c.destroyed = true;
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            }
            _methods[key] = found;
            return found;
        }

        /// <summary>
        /// Calls a message method by name (with the argument when it takes one). An exception is
        /// logged and the loop goes on, as the engine does.
        /// </summary>
        internal static bool Invoke(MonoBehaviour b, string name, object arg, bool allowArgument)
        {
            var method = FindMethod(b.GetType(), name, 0);
            object[] args = null;
            if (allowArgument)
            {
                var withArg = FindMethod(b.GetType(), name, 1);
                if (withArg != null && (method == null || arg != null))
                {
                    method = withArg;
                    args = new[] { arg };
                }
            }
            if (method == null)
            {
                return false;
            }
            Guard(() => method.Invoke(b, args));
            return true;
        }

        /// <summary>Runs a handler; an exception is logged and the caller goes on, as the engine does.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static void SendToObject(GameObject go, string name, object arg)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>())
            {
                // Besides trigger messages, only live behaviours are called; Unity's SendMessage
                // also reaches disabled components on an active object.
                if (b.liveEnabled || name.StartsWith("OnTrigger", StringComparison.Ordinal))
                {
                    Invoke(b, name, arg, true);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator root)
        {
            foreach (var c in _coroutines.Where(c => c.owner == owner && (root == null || c.root == root)).ToList())
            {
                c.done = true;
                _coroutines.Remove(c);
            }
        }

        private static void resumeCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToList())
            {
                if (c.done || !_coroutines.Contains(c) || (c.waiting is WaitForEndOfFrame) != endOfFrame)
                {
                    continue;
                }
                var ready = c.waiting == null || c.waiting is WaitForEndOfFrame
                            || (c.waiting is WaitForSeconds s && Time.time >= s.until)
                            || (c.waiting is WaitForSecondsRealtime r && Time.realtimeSinceStartup >= r.until)
                            || (c.waiting is Coroutine inner && inner.done)
                            || !(c.waiting is YieldInstruction);
                if (ready && (endOfFrame || c.startedFrame != Time.frameCount))
                {
                    step(c);
                }
            }
        }

        /// <summary>Runs a coroutine to its next yield; a yielded enumerator runs nested.</summary>
        private static void step(Coroutine c)
        {
            c.startedFrame = Time.frameCount;
            while (c.stack.Count > 0)
            {
                bool moved;
                try
                {
                    moved = c.stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    c.stack.Clear();
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                var current = c.stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds s)
                {
                    s.until = Time.time + s.seconds;
                }
                if (current is WaitForSecondsRealtime r)
                {
                    r.until = Time.realtimeSinceStartup + r.seconds;
                }
                c.waiting = current;
                return;
            }
            c.done = true;
            _coroutines.Remove(c);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        internal int startedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public static class Time
    {
        private static float _timeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Real time here is the simulated unscaled clock, so WaitForSecondsRealtime follows
        /// frames, not the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        /// <summary>
        /// Read-only and tied to the frame step here; in Unity it is a separate, settable value.
        /// </summary>
        public static float fixedDeltaTime { get { return PlayerLoop.Step; } }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * _timeScale;
            unscaledTime += step;
            time += deltaTime;
        }

        internal static void Reset()
        {
            _timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            frameCount = 0;
        }
    }
}
