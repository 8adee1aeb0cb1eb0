// Stand-in for Unity's Time, Input, Debug, PlayerPrefs and Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advances by the fixed frame step rather than by wall-clock time as in Unity, and
        /// Time.Reset leaves it running.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Nothing in this stub reads this value; setting it does not change how often FixedUpdate
        /// runs, unlike Unity.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; timeScale = 1f; frameCount = 0; }
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly List<Touch> touches = new List<Touch>();

        internal static void Reset()
        {
            pendingDown.Clear(); pendingUp.Clear(); held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touches.Clear();
            mousePosition = Vector3.zero; acceleration = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(pendingDown);
            up = new HashSet<KeyCode>(pendingUp);
            held.UnionWith(down);
            held.ExceptWith(up);
            pendingDown.Clear(); pendingUp.Clear();
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static Vector3 mousePosition { get; internal set; }
        public static Vector3 acceleration { get; internal set; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Debug
    {
        /// <summary>
        /// Always false here, although the platform defaults to WindowsEditor, where Unity reports
        /// true.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        static void Emit(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Host.Write((type == LogType.Log ? "" : type + ": ") + text);
            Application.Raise(text, type);
        }
        public static void Log(object message) { Emit(LogType.Log, message); }
        public static void LogWarning(object message) { Emit(LogType.Warning, message); }
        public static void LogError(object message) { Emit(LogType.Error, message); }
        public static void LogException(Exception exception) { Emit(LogType.Exception, exception); }
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    /// <summary>Keys and values kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                string raw = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
                values[key] = parts[1] == "i" ? int.Parse(raw) : parts[1] == "f" ? float.Parse(raw, System.Globalization.CultureInfo.InvariantCulture) : (object)raw;
            }
        }
        static Dictionary<string, object> Values { get { if (values == null) Reload(); return values; } }
        static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => B64(kv.Key) + "\t" + (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t"
                + B64(kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
        }
        /// <summary>
        /// Every set writes the whole file to disk at once, unlike Unity, which writes only on Save
        /// or on quitting.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
    }

    public enum UserAuthorization { WebCam = 1 }

    public static class Application
    {
        static string data;
        /// <summary>The 001_ParticlePlayground folder, found above the running program (or UNITY_DATA_PATH).</summary>
        public static string dataPath
        {
            get
            {
                if (data != null) return data;
                data = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); data == null && dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "001_ParticlePlayground"))) data = Path.Combine(dir.FullName, "001_ParticlePlayground");
                return data;
            }
            set { data = value; }
        }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "standin-prefs");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;
        public static string version { get; set; } = "1.0";

        public static event LogCallback logMessageReceived;
        internal static void Raise(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }

        public static void Quit() { Host.QuitRequested = true; Host.Write("Application.Quit"); }
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Host.Write("Application.OpenURL " + url); }
        /// <summary>
        /// Completes at once with no permission prompt, where Unity may ask the user on some
        /// platforms.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation { doneValue = true }; }

        public static bool isLoadingLevel { get { return Host.pendingScene.HasValue; } }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal Scene(int index, string name) { buildIndex = index; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// A name or index not in SceneNames still loads here (index -1, or a made-up "Scene"
        /// name), whereas Unity logs an error and loads nothing.
        /// </summary>
        static Scene Named(string name) { return new Scene(Array.IndexOf(Host.SceneNames, name), name); }
        static Scene Indexed(int index) { return new Scene(index, index >= 0 && index < Host.SceneNames.Length ? Host.SceneNames[index] : "Scene" + index); }
        public static Scene GetActiveScene() { return Host.activeScene; }
        public static void LoadScene(int sceneBuildIndex) { Host.RequestScene(Indexed(sceneBuildIndex), null); }
        public static void LoadScene(string sceneName) { Host.RequestScene(Named(sceneName), null); }
        /// <summary>
        /// The mode is ignored, so every load replaces the scene, unlike Unity's additive loading.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { var op = new SceneLoad(); Host.RequestScene(Indexed(sceneBuildIndex), op); return op; }

        // As in Unity, a load waiting for allowSceneActivation reports 0.9 until the scene is activated.
        class SceneLoad : AsyncOperation { public override float progress { get { return isDone ? 1f : 0.9f; } } }
    }
}
