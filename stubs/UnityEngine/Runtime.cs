// Stand-in for Unity's runtime services (Debug, Application, PlayerPrefs, Resources, Input,
// Screen, SceneManager): not Unity. Logs go to stdout, paths sit under Engine.RuntimeFolder,
// preferences persist to a file there, Resources answers what the host registered, and
// Input reads a queue that the host or a test fills.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();
        /// <summary>Every line logged, for tests to read.</summary>
        public static readonly List<string> Lines = new List<string>();

        static void Write(string kind, object message)
        {
            var line = kind + (message ?? "Null");
            lock (gate)
            {
                Lines.Add(line);
                if (Lines.Count > 20000) Lines.RemoveRange(0, 10000);
                Console.WriteLine(line);
            }
        }
        /// <summary>A copy of the logged lines, safe to read while other threads log.</summary>
        public static string[] Snapshot() { lock (gate) return Lines.ToArray(); }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("[warning] ", message); }
        public static void LogWarning(object message, Object context) { Write("[warning] ", message); }
        public static void LogError(object message) { Write("[error] ", message); }
        public static void LogError(object message, Object context) { Write("[error] ", message); }
        public static void LogException(Exception e) { Write("[exception] ", e); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void Assert(bool condition, object message = null) { if (!condition) Write("[assert] ", message); }
    }

    public static class Application
    {
        public static string dataPath { get { return Dir("Data"); } }
        public static string persistentDataPath { get { return Dir("persistent"); } }
        public static string streamingAssetsPath { get { return Dir(Path.Combine("Data", "StreamingAssets")); } }
        public static string temporaryCachePath { get { return Dir("temp"); } }
        public static string consoleLogPath { get { return Path.Combine(Dir("logs"), "Player.log"); } }
        public static string productName = "GameCenter";
        public static string version = "1.0.0";
        public static string unityVersion = "2021.3.0f1";
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Always true in this stub; Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isFocused = true;
        public static int targetFrameRate = -1;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        static string Dir(string sub)
        {
            var p = Path.Combine(Engine.RuntimeFolder, sub);
            Directory.CreateDirectory(p);
            return p;
        }
        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// The exit code is ignored here; Unity's player passes it on as the process exit code.
        /// </summary>
        public static void Quit(int exitCode) { Engine.Quit(); }
        /// <summary>
        /// Only logs the URL here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string File { get { return Path.Combine(Engine.RuntimeFolder, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            values = System.IO.File.Exists(File)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }
        /// <summary>
        /// Every Set writes the whole file at once; Unity keeps changes in memory until Save or a
        /// normal quit.
        /// </summary>
        static void Set(string key, object v) { lock (values) { values[key] = v; Save(); } }
        static T Get<T>(string key, T fallback)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v)) return fallback;
                try { return v is T t ? t : (T)Convert.ChangeType(v, typeof(T)); } catch { return fallback; }
            }
        }
        public static void SetInt(string key, int value) { Set(key, (long)value); }
        public static void SetFloat(string key, float value) { Set(key, (double)value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && (v is long || v is int) ? (int)Get<long>(key, defaultValue) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out var v) && v is double ? (float)Get<double>(key, defaultValue) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (values) return values.ContainsKey(key); }
        public static void Save() { lock (values) System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(values)); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> registry = new Dictionary<string, Func<Object>>();
        /// <summary>The host registers what Resources.Load answers under a path.</summary>
        public static void Register(string path, Func<Object> make) { registry[path] = make; }
        internal static void Reset() { registry.Clear(); }

        public static Object Load(string path) { return registry.TryGetValue(path, out var f) ? f() : null; }
        public static Object Load(string path, Type type) { var o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object
        {
            var o = Load(path);
            if (o is T t) return t;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(typeof(T))) return g.GetComponent<T>();
            return null;
        }
        /// <summary>
        /// The asset is loaded before the request is returned; Unity loads it in the background
        /// over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path) }; }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class ResourceRequest : AsyncOperation { public Object asset; }

    /// <summary>Keyboard, axes and mouse from a queue: a queued key is down for one frame, then up.</summary>
    public static class Input
    {
        static readonly Queue<KeyCode> queued = new Queue<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;
        public static bool multiTouchEnabled;

        public static void QueueKey(KeyCode key) { lock (queued) queued.Enqueue(key); }
        public static void SetAxis(string name, float value) { lock (axes) axes[name] = value; }
        internal static void Reset() { lock (queued) queued.Clear(); down.Clear(); held.Clear(); up.Clear(); lock (axes) axes.Clear(); }

        internal static void BeginFrame()
        {
            up.Clear();
            up.UnionWith(held);
            held.Clear();
            down.Clear();
            // A key is held for its one frame only and is reported up on the next; in Unity GetKey
            // stays true as long as the key is held.
            lock (queued) if (queued.Count > 0) { var k = queued.Dequeue(); down.Add(k); held.Add(k); up.Remove(k); }
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKeyDown(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k); }
        public static bool GetKey(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKey(k); }
        public static bool GetKeyUp(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k); }
        public static float GetAxis(string name) { lock (axes) return axes.TryGetValue(name, out var v) ? v : 0f; }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool anyKeyDown { get { return down.Count > 0; } }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;
        public static int sleepTimeout;
        public static float dpi = 96;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// The refresh rate is fixed at 60 here; Unity reports the display's rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>
        /// Always true here, even for a default Scene; Unity gives false for a scene that is not
        /// loaded.
        /// </summary>
        public bool isLoaded { get { return true; } }
    }
    public enum LoadSceneMode { Single, Additive }

    /// <summary>LoadScene unloads the scene's objects (not those kept) and asks the host's scene builder.</summary>
    public static class SceneManager
    {
        static Scene active = new Scene { name = "", buildIndex = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int index) { Load(index.ToString(), index, LoadSceneMode.Single); }
        public static void LoadScene(int index, LoadSceneMode mode) { Load(index.ToString(), index, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, -1, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int index) { LoadScene(index); return new AsyncOperation(); }
        /// <summary>
        /// Loads before the call returns, and the async forms do too; Unity's LoadScene completes
        /// on the next frame, and a scene loaded by index takes its own name, not the index as
        /// text.
        /// </summary>
        static void Load(string name, int index, LoadSceneMode mode)
        {
            Debug.Log("[scene] load " + name);
            if (mode == LoadSceneMode.Single) Engine.UnloadScene();
            active = new Scene { name = name, buildIndex = index };
            Engine.SceneBuilder?.Invoke(name);
            sceneLoaded?.Invoke(active, mode);
        }
    }
}
