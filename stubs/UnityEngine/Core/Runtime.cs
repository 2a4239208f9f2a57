// Stand-in for the Unity engine: Time, Debug, Application, Resources, ScriptableObject, Gizmos and
// the input state that the Input stand-ins read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 1f / 60f;
        static double _time, _unscaled, _fixedTime;
        static float _deltaTime;
        static bool _inFixed;

        public static float time => (float)(_inFixed ? _fixedTime : _time);
        public static float deltaTime => _inFixed ? fixedDeltaTime : _deltaTime;
        public static float unscaledTime => (float)_unscaled;
        /// <summary>
        /// This follows the simulated unscaled clock, not the wall clock that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaled;
        public static float fixedTime => (float)_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// Every frame adds exactly FrameLength of simulated time, however much time really passed,
        /// so at timeScale 0.5 deltaTime is always 1/120 s; Unity measures each real frame instead.
        /// </summary>
        internal static void BeginFrame()
        {
            frameCount++;
            _unscaled += FrameLength;
            _deltaTime = FrameLength * timeScale;
            _time += _deltaTime;
        }
        internal static void BeginFixed() { _fixedTime += fixedDeltaTime; _inFixed = true; }
        internal static void EndFixed() => _inFixed = false;
        internal static void Reset()
        {
            _time = _unscaled = _fixedTime = 0; _deltaTime = 0; _inFixed = false;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        /// <summary>
        /// This draws nothing, whereas Unity shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            if (type != LogType.Log && type != LogType.Warning) Engine.errors.Add(text);
            Console.Out.WriteLine(type switch
            {
                LogType.Log => text,
                LogType.Warning => "Warning: " + text,
                _ => type + ": " + text,
            });
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the project's company and product names; here it
                // comes from an environment variable or a fixed folder under the home directory.
                var dir = Environment.GetEnvironmentVariable("DESYNCHED_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Desynched");
                Directory.CreateDirectory(dir);
                return dir.TrimEnd('/');
            }
        }
        /// <summary>
        /// This only sets a flag, whereas Unity closes the running player.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            Engine.EnsureInit();
            return Engine.resources.TryGetValue(path, out var asset) ? As(asset, type) : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            Engine.EnsureInit();
            var prefix = path.TrimEnd('/') + "/";
            return Engine.resources.Where(kv => kv.Key == path || kv.Key.StartsWith(prefix) || path == "")
                .Select(kv => As(kv.Value, type)).Where(o => o != null).ToArray();
        }
        static Object As(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.SendMessage(so, "Awake", null);
            Engine.SendMessage(so, "OnEnable", null);
            return so;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>The keyboard and mouse as the stand-in holds them: keys by KeyCode name.</summary>
    internal static class InputState
    {
        static readonly HashSet<string> _held = new(), _now = new(), _before = new();
        internal static Vector2 mousePosition;
        internal static void SetKey(string key, bool down) { if (down) _held.Add(key); else _held.Remove(key); }
        internal static void BeginFrame()
        {
            _before.Clear(); _before.UnionWith(_now);
            _now.Clear(); _now.UnionWith(_held);
        }
        internal static bool Held(string key) => _now.Contains(key);
        internal static bool Down(string key) => _now.Contains(key) && !_before.Contains(key);
        internal static bool Up(string key) => !_now.Contains(key) && _before.Contains(key);
        internal static void Reset() { _held.Clear(); _now.Clear(); _before.Clear(); mousePosition = default; }
    }
}
