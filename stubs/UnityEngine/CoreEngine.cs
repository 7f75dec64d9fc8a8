// Stand-in for UnityEngine (Unity engine): the player loop. The host calls Engine.Frame/Advance; each frame runs
// Start, Update, coroutines, Tick (tweens, SDK answers), LateUpdate, then destroys what was destroyed during it.
// An exception in a script's message or coroutine is written to standard error and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Timer { public float at; public Action action; public Object owner; }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static List<Action> later = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Raised once a frame after Update, with the frame's deltaTime (DOTween, the SDK stand-in).</summary>
        public static event Action<float> Tick;
        public static string ResourcesRoot = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>Scene name to scene file (the host registers them).</summary>
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>();
        internal static string pendingScene;

        public static void Later(Action action) { later.Add(action); }

        internal static void After(float seconds, Action action, Object owner = null)
        {
            timers.Add(new Timer { at = Time.time + seconds, action = action, owner = owner });
        }

        public static IEnumerable<GameObject> AllLive()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in roots.ToArray()) AddTree(go, list);
            return list;
        }

        private static void AddTree(GameObject go, List<GameObject> list)
        {
            if (go.destroyed) return;
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) AddTree(child.gameObject, list);
        }

        public static void Advance(float seconds, float step = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += step) Frame(Math.Min(step, seconds - t));
        }

        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            List<Action> now = later;
            later = new List<Action>();
            foreach (Action a in now) a();
            foreach (Timer t in timers.Where(t => t.at <= Time.time).ToList()) {
                timers.Remove(t);
                t.action();
            }
            List<Component> live = AllLive().Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
            foreach (MonoBehaviour b in live.OfType<MonoBehaviour>())
                if (!b.started && b.isActiveAndEnabled && !b.destroyed) {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (Component c in live) if (Running(c)) Send(c, "Update");
            foreach (Coroutine co in coroutines.ToArray()) co.Step();
            coroutines.RemoveAll(c => c.done);
            Tick?.Invoke(dt);
            foreach (Component c in live) if (Running(c)) Send(c, "LateUpdate");
            EndOfFrame();
            Input.EndFrame();
        }

        internal static void EndOfFrame()
        {
            while (destroyQueue.Count > 0) {
                Object[] items = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in items) DestroyNow(o);
            }
            if (pendingScene != null) {
                string scene = pendingScene;
                pendingScene = null;
                SceneManagement.SceneManager.Build(scene);
            }
        }

        /// <summary>Behaviours get Update once started and while enabled; plain components (Rigidbody2D) while active.</summary>
        private static bool Running(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy || c is Transform) return false;
            return !(c is Behaviour b) || b is MonoBehaviour && b.started && b.enabled;
        }

        /// <summary>Sends a message to every active behaviour (e.g. OnApplicationPause from the host).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in AllLive().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                if (b.isActiveAndEnabled) Send(b, message, args);
        }

        /// <summary>Throws every object away, kept ones too, without their OnDestroy, and clears timers, coroutines and tweens (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in AllLive()) {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            roots.Clear();
            destroyQueue.Clear();
            timers.Clear();
            coroutines.Clear();
            later.Clear();
            pendingScene = null;
            DG.Tweening.DOTween.KillAll();
            Time.time = 0;
            Input.EndFrame();
        }

        internal static bool Send(Component target, string name, params object[] args)
        {
            Type type = target.GetType();
            var key = (type, name + "/" + args.Length);
            if (!methods.TryGetValue(key, out MethodInfo m)) {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null) return false;
            try {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
            return true;
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            var tree = new List<GameObject>();
            AddTree(go, tree);
            foreach (GameObject g in tree) {
                if (!ActiveBelow(g, go)) continue;
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray()) {
                    if (after) Wake(b);
                    else if (b.awoken && b.enabled) Send(b, "OnDisable");
                }
                if (!after) foreach (Coroutine co in coroutines) if (co.owner.gameObject == g) co.done = true;
            }
        }

        private static bool ActiveBelow(GameObject g, GameObject top)
        {
            for (Transform t = g.transform; t != top.transform; t = t.parentTransform) if (!t.gameObject.selfActive) return false;
            return true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Component c && !(obj is Transform)) {
                if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
                // Components that are not Behaviours also get OnDestroy here if they declare it.
                // Unity sends such messages only to MonoBehaviours.
                if (!(c is Behaviour bb) || bb.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject go = obj as GameObject ?? ((Transform)obj).gameObject;
            bool active = go.activeInHierarchy;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component comp in go.components.ToArray()) {
                if (comp is Behaviour b && b.awoken) {
                    if (active && b.enabled) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                comp.destroyed = true;
            }
            foreach (Coroutine co in coroutines) if (co.owner.gameObject == go) co.done = true;
            timers.RemoveAll(t => t.owner is Component tc && tc.gameObject == go);
            go.destroyed = true;
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            roots.Remove(go);
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 30f;
        public static float time;
        public static int frameCount;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Only isDone is kept here. Unity's AsyncOperation also has progress, allowSceneActivation,
    /// priority and the completed event.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; protected internal set; }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float resumeAt;
        internal bool done;
        private int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            if (done || steppedFrame == Time.frameCount) return;
            steppedFrame = Time.frameCount;
            if (owner == null) {
                done = true;
                return;
            }
            if (waitingFor is WaitForSeconds && Time.time < resumeAt - 1e-4f) return;
            if (waitingFor is AsyncOperation op && !op.isDone) return;
            if (waitingFor is Coroutine co && !co.done) return;
            waitingFor = null;
            while (stack.Count > 0) {
                IEnumerator top = stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Console.Error.WriteLine(e);
                    break;
                }
                if (!more) {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }
}
