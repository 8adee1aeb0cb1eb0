// Stand-in only: the engine's part. Tests and the start example drive frames, keys and scenes
// through this class; the game's scripts never call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        public static float DeltaTime = 0.02f;
        public static readonly List<string> Log = new List<string>();
        /// <summary>Writes each log line to the console too (the start example uses it).</summary>
        public static bool Echo;
        /// <summary>Raised once a frame after Update, for stand-ins that work over frames.</summary>
        public static event Action OnFrame;
        /// <summary>Raised by Reset, for stand-ins that keep state of their own.</summary>
        public static event Action OnReset;
        /// <summary>Build index → scene name, as in the build settings the scripts use.</summary>
        public static string[] SceneNames = { "MainMenu", "Game", "Dinosaur", "Register", "YolkPark", "LevelSG", "GAMETY", "SG" };
        /// <summary>Builds a scene's objects when it is loaded (scene files are not written): by scene name.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static bool QuitRequested;
        public static readonly List<string> OpenedUrls = new List<string>();

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static SceneManagement.Scene activeScene = new SceneManagement.Scene(0, "MainMenu");
        internal static SceneManagement.Scene? pendingScene;
        internal static AsyncOperation pendingLoad;

        /// <summary>Empties the scene, the log, the input and gives PlayerPrefs a fresh folder.</summary>
        public static void Reset()
        {
            foreach (var mb in Behaviours()) Call(mb, "OnApplicationQuit");
            foreach (var go in roots.ToArray()) DestroyNow(go);
            roots.Clear(); toDestroy.Clear(); Log.Clear(); OpenedUrls.Clear(); SceneBuilders.Clear();
            pendingScene = null; pendingLoad = null; QuitRequested = false;
            activeScene = new SceneManagement.Scene(0, SceneNames[0]);
            Time.Reset(); Input.Reset();
            Application.platform = RuntimePlatform.WindowsEditor;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Reload();
            OnReset?.Invoke();
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds) { Step(Mathf.Max(1, Mathf.CeilToInt(seconds / DeltaTime))); }
        public static void Press(KeyCode key) { Input.pendingDown.Add(key); }
        public static void Release(KeyCode key) { Input.pendingUp.Add(key); }
        /// <summary>Presses a key for one frame and releases it on the next (GetKeyDown, then GetKeyUp).</summary>
        public static void Tap(KeyCode key) { Press(key); Step(); Release(key); Step(); }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void SetAcceleration(Vector3 value) { Input.acceleration = value; }

        internal static void Write(string line)
        {
            Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        // ---- scene registry ----
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
        internal static IEnumerable<GameObject> SceneObjects()
        {
            return roots.ToArray().Where(r => !r.destroyed).SelectMany(r => r.Subtree(true)).ToList();
        }
        static List<MonoBehaviour> Behaviours()
        {
            return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        // ---- life cycle ----
        internal static void Activate(GameObject go)
        {
            foreach (var g in go.Subtree(false).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.Subtree(true).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) Sleep(mb, true);
        }
        static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) mb.StopAllCoroutines();
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }
        internal static void ComponentAdded(Component c) { if (c is MonoBehaviour mb) Wake(mb); }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.enabled) Wake(mb); else Sleep(mb, false);
        }

        internal static void ScheduleDestroy(Object obj, float at) { toDestroy.Add(new KeyValuePair<Object, float>(obj, at)); }
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in go.Subtree(true).ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                }
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored in this stub, whereas Unity refuses
                // it with an error in the log.
                if (c is Transform) return;
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Sleep(mb, true);
                mb.CancelInvoke();
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);   // by the Type: each load of a lesson DLL gives new types of the same name
            if (methods.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name).ToList();
                found = all.FirstOrDefault(m => m.GetParameters().Length == argc) ?? all.FirstOrDefault(m => m.GetParameters().Length <= 1);
            }
            methods[key] = found;
            return found;
        }
        static void Call(MonoBehaviour mb, string name) { Message(mb, name, null, false); }
        /// <summary>Calls a message method by name like Unity (any visibility, base classes too); a returned IEnumerator runs as a coroutine.</summary>
        internal static bool Message(MonoBehaviour mb, string name, object value, bool withValue)
        {
            var m = FindMethod(mb.GetType(), name, withValue && value != null ? 1 : 0);
            if (m == null) return false;
            var ps = m.GetParameters();
            object result = null;
            try { result = m.Invoke(mb, ps.Length == 0 ? new object[0] : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            // Any message method that returns an IEnumerator is started as a coroutine here,
            // including Awake, Update and LateUpdate, unlike Unity, where per-frame messages such
            // as Update cannot be coroutines.
            if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, name);
            return true;
        }

        // ---- coroutines ----
        internal class Invocation { public string method; public float at; public float repeat; }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, methodName = name };
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.waitOn = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction && !((CustomYieldInstruction)y).keepWaiting)) { co.stack.Push(nested); continue; }
                co.waitOn = y ?? co;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; co.owner.coroutines.Remove(co); }

        static bool Ready(Coroutine co, bool endOfFrame, bool fixedStep)
        {
            var w = co.waitOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (w is WaitForFixedUpdate) return fixedStep;
            if (endOfFrame || fixedStep) return false;
            if (w is WaitForSeconds) return Time.time >= co.waitUntil - 1e-5f;
            if (w is Coroutine other && other != co) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            return co.waitFrame < Time.frameCount;
        }
        static void ResumeCoroutines(bool endOfFrame, bool fixedStep)
        {
            foreach (var mb in Behaviours())
                foreach (var co in mb.coroutines.ToList())
                    if (!co.done && mb.gameObject.activeInHierarchy && !mb.destroyed && Ready(co, endOfFrame, fixedStep)) Advance(co);
        }

        static void RunInvokes()
        {
            foreach (var mb in Behaviours())
                foreach (var inv in mb.invokes.ToList())
                {
                    if (Time.time < inv.at - 1e-5f || !mb.invokes.Contains(inv)) continue;
                    if (inv.repeat < 0) mb.invokes.Remove(inv); else inv.at += Mathf.Max(inv.repeat, 1e-4f);
                    Call(mb, inv.method);
                }
        }

        static void CallAll(string name, Func<MonoBehaviour, bool> filter)
        {
            foreach (var mb in Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && filter(mb)) Call(mb, name);
        }

        // ---- the frame ----
        static void Frame()
        {
            Time.BeginFrame(DeltaTime);
            Input.BeginFrame();
            foreach (var mb in Behaviours())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled && mb.awoken) { mb.started = true; Call(mb, "Start"); }
            // FixedUpdate runs exactly once per frame here, whatever Time.fixedDeltaTime is,
            // unlike Unity, which runs it zero or more times a frame to keep up with fixed-step
            // time.
            CallAll("FixedUpdate", mb => mb.started);
            ResumeCoroutines(false, true);
            CallAll("Update", mb => mb.started);
            ResumeCoroutines(false, false);
            RunInvokes();
            CallAll("LateUpdate", mb => mb.started);
            try { OnFrame?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            ResumeCoroutines(true, false);
            foreach (var d in toDestroy.Where(d => d.Value <= Time.time + 1e-5f).ToList())
            {
                toDestroy.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingScene.HasValue && (pendingLoad == null || pendingLoad.allowSceneActivation)) LoadPendingScene();
        }

        internal static void RequestScene(SceneManagement.Scene scene, AsyncOperation op)
        {
            pendingScene = scene;
            pendingLoad = op;
        }
        static void LoadPendingScene()
        {
            var scene = pendingScene.Value;
            pendingScene = null;
            // Roots leave the scene at once, with OnDisable and OnDestroy, before the new scene's
            // builder runs; only roots marked by DontDestroyOnLoad survive.
            foreach (var go in roots.ToList()) if (!go.dontDestroy) DestroyNow(go);
            activeScene = scene;
            Write("Scene loaded: " + scene.buildIndex + " " + scene.name);
            if (pendingLoad != null) pendingLoad.doneValue = true;
            pendingLoad = null;
            if (SceneBuilders.TryGetValue(scene.name, out var build)) build();
        }
    }
}
