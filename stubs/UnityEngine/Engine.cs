// Stand-in for the Unity engine's player loop: messages by name, frames, coroutines, deferred
// destruction and scene loads. The host (the example program or a test) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static string pendingScene;

        /// <summary>Scene names in build order (Application.loadedLevel indexes them).</summary>
        public static List<string> SceneNames = new List<string>();
        /// <summary>The host's builder: creates the objects of the named scene.</summary>
        public static Action<string> SceneBuilder;
        public static string LoadedScene = string.Empty;
        internal static float levelLoadTime, lastFrame;

        class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public float resumeAt;
            public bool endOfFrame;
        }

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToList(); } }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (Type k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methods[(t, name)] = m;
        }

        /// <summary>Calls a message by name, with the argument or without one; an exception is logged
        /// and the caller goes on, as in the engine.</summary>
        public static void Send(Component c, string message, params object[] arg)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null) return;
            if (m.GetParameters().Length > arg.Length) { Debug.Log("Failed to call " + message + " of " + c.GetType().Name + ": it takes a parameter"); return; }
            Invoke(c, m, m.GetParameters().Length == 0 ? null : arg);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.Log("Exception in " + m.DeclaringType.Name + "." + m.Name + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                return null;
            }
        }

        /// <summary>Sends a message to every script on every active object, enabled or not.</summary>
        public static void Broadcast(string message, params object[] arg)
        {
            foreach (var go in Objects.Where(o => o.activeInHierarchy))
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                    if (!go.destroyed && !b.destroyed) Send(b, message, arg);
        }

        internal static void Awaken(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.destroyed) Send(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (nowActive) Awaken(b);
                else if (b.enabled && b.awoken) Send(b, "OnDisable");
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void Destroy(Object o)
        {
            if (o != null && !doomed.Contains(o)) doomed.Add(o);
        }

        static void DestroyNow(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            if (go.activeInHierarchy)
                foreach (var b in go.components.OfType<Behaviour>())
                    if (b.enabled && b.awoken) Send(b, "OnDisable");
            // No OnDestroy message is sent here, whereas Unity sends OnDestroy to each script of a
            // destroyed object.
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.Log("Exception in coroutine: " + e.Message); more = false; }
            if (!more) { coroutines.Remove(c); return; }
            // WaitForSeconds is timed on realtimeSinceStartup here, while Unity's waits in scaled
            // game time; any other yielded value, a nested IEnumerator included, just resumes the
            // routine next frame, where Unity would first run the nested routine to its end.
            c.endOfFrame = c.routine.Current is WaitForEndOfFrame;
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.realtimeSinceStartup + w.seconds : 0;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                if (c.endOfFrame == endOfFrame && Time.realtimeSinceStartup >= c.resumeAt) Step(c);
            }
        }

        /// <summary>One frame: network input, Start and Update, coroutines, then destruction and a
        /// pending scene load at the end of the frame.</summary>
        public static void Frame()
        {
            Network.Poll();
            float now = Time.realtimeSinceStartup;
            // deltaTime here is the unscaled wall-clock time between Frame calls, while Unity's
            // Time.deltaTime is scaled by Time.timeScale.
            Time.deltaTime = lastFrame == 0 ? 0 : now - lastFrame;
            lastFrame = now;
            var live = Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live)
                if (!b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) { b.started = true; Send(b, "Start"); }
            foreach (var b in live)
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            RunCoroutines(false);
            RunCoroutines(true);
            foreach (var o in doomed.ToList())
                if (!o.destroyed) DestroyNow(o as GameObject ?? ((Component)o).gameObject);
            doomed.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
        }

        internal static void LoadScene(string name) { pendingScene = name; }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad and runs the host's builder.</summary>
        public static void LoadNow(string name)
        {
            foreach (var go in Objects.Where(o => o.transform.parent == null && !o.kept)) DestroyNow(go);
            NetworkView.ResetIds();
            LoadedScene = name;
            levelLoadTime = Time.realtimeSinceStartup;
            Debug.Log("Scene loaded: " + name);
            SceneBuilder?.Invoke(name);
            Broadcast("OnLevelWasLoaded", SceneNames.IndexOf(name));
        }

        /// <summary>A mouse click as the engine delivers it: enter, over with the button down, exit;
        /// each only while the object's collider is enabled.</summary>
        public static bool Click(GameObject go)
        {
            bool hit = false;
            foreach (string message in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseExit" })
            {
                var collider = go.GetComponent<BoxCollider>();
                if (go.destroyed || !go.activeInHierarchy || collider == null || !collider.enabled) break;
                hit = true;
                Input.buttonDown = Input.buttonHeld = message == "OnMouseOver";
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) Send(b, message);
            }
            Input.buttonDown = Input.buttonHeld = false;
            return hit;
        }

        /// <summary>Destroys everything, kept objects too (for a fresh start in one process).</summary>
        public static void Reset()
        {
            foreach (var go in Objects.Where(o => o.transform.parent == null)) DestroyNow(go);
            doomed.Clear();
            coroutines.Clear();
            pendingScene = null;
            Network.Disconnect();
        }
    }
}
