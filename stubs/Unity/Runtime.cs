// Stand-in for UnityEngine (Unity engine): Time, Input, Debug, Application, Screen, PlayerPrefs, Resources, JsonUtility
// and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Simulated time: advanced by the host's frames.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        internal static int frameCount { get; set; }
        internal static void Reset() { deltaTime = time = 0; frameCount = 0; }
    }

    public enum KeyCode
    {
        None = 0, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, Escape = 27,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    /// <summary>Keys and touches the host set for the current frame (EngineHost.PressKey / SetTouches).</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> _nextKeys = new HashSet<KeyCode>();
        internal static Touch[] _nextTouches = new Touch[0];
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);
        /// <summary>
        /// GetKey reads the same one-frame set as GetKeyDown, so it is true only in the frame the
        /// host pressed the key. Unity's GetKey stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];
        public static Touch[] touches => (Touch[])_touches.Clone();

        internal static void BeginFrame()
        {
            _keys.Clear();
            _keys.UnionWith(_nextKeys);
            _nextKeys.Clear();
            _touches = _nextTouches;
            _nextTouches = new Touch[0];
        }
        internal static void EndFrame() { _keys.Clear(); _touches = new Touch[0]; }
        internal static void Reset() { _nextKeys.Clear(); _nextTouches = new Touch[0]; EndFrame(); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Prints to the console and raises Application.logMessageReceived(Threaded).</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, Trace());
        /// <summary>
        /// The context object is ignored here. Unity uses it to highlight that object in the Editor
        /// when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message, Trace());
        public static void LogError(object message) => Write(LogType.Error, message, Trace());
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Trace()); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, Trace()); }

        static string Trace() => new System.Diagnostics.StackTrace(2, false).ToString();

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.Raise(text, stackTrace, type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>The game plays on an Android phone.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>Raised for logs on the main thread.</summary>
        public static event LogCallback logMessageReceived;
        /// <summary>Raised for logs on any thread.</summary>
        public static event LogCallback logMessageReceivedThreaded;

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string OpenedURL { get; private set; }

        /// <summary>
        /// The URL is only recorded and printed here. Unity opens it, for example in the default
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { OpenedURL = url; Console.WriteLine("[OpenURL] " + url); }

        /// <summary>Records the request (EngineHost.QuitRequested); OnApplicationQuit runs at the end of the frame.</summary>
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
            Engine.quitPending = true;
        }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            var main = MainThreadContext.Current;
            if (main != null && main._thread == System.Threading.Thread.CurrentThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            runInBackground = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenedURL = null;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>A 1334x750 phone screen in landscape.</summary>
    public static class Screen
    {
        public static int width => 1334;
        public static int height => 750;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    /// <summary>Kept in memory; EngineHost.Reset clears them unless asked to keep them.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _prefs = new Dictionary<string, object>();
        public static void SetString(string key, string value) { lock (_prefs) _prefs[key] = value; }
        public static void SetInt(string key, int value) { lock (_prefs) _prefs[key] = value; }
        public static void SetFloat(string key, float value) { lock (_prefs) _prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { lock (_prefs) return _prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { lock (_prefs) return _prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (_prefs) return _prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static bool HasKey(string key) { lock (_prefs) return _prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_prefs) _prefs.Remove(key); }
        public static void DeleteAll() { lock (_prefs) _prefs.Clear(); }
        /// <summary>
        /// Save writes nothing in this stub. Unity's writes the preferences to persistent storage.
        /// </summary>
        public static void Save() { }
    }

    /// <summary>What the host registered with EngineHost.Prefab / AddResource, else null.</summary>
    public static class Resources
    {
        public static Object Load(string path) => EngineHost.GetResource(path);
        public static T Load<T>(string path) where T : Object => EngineHost.GetResource(path) as T;
    }

    /// <summary>Fills the public (and [SerializeField]) fields of an object from JSON, leaving the others as they are.</summary>
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            Fill(doc.RootElement, objectToOverwrite);
        }

        static void Fill(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!e.TryGetProperty(f.Name, out var v)) continue;
                // Any non-primitive, non-string field with a JSON object value is filled here,
                // creating an instance if it is null. Unity's JsonUtility fills only fields whose
                // types it can serialize, such as [Serializable] classes.
                if (v.ValueKind == JsonValueKind.Object && !f.FieldType.IsPrimitive && f.FieldType != typeof(string))
                {
                    object inner = f.GetValue(target) ?? Activator.CreateInstance(f.FieldType, true);
                    Fill(v, inner);
                    f.SetValue(target, inner);
                }
                else f.SetValue(target, Convert(v, f.FieldType));
            }
        }

        static object Convert(JsonElement v, Type t)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool) && v.ValueKind == JsonValueKind.String) return v.GetString() == "true";
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            double n = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble();
            if (t.IsEnum) return Enum.ToObject(t, (long)n);
            if (t == typeof(int)) return (int)n;
            if (t == typeof(long)) return (long)n;
            if (t == typeof(float)) return (float)n;
            if (t == typeof(double)) return n;
            return JsonSerializer.Deserialize(v.GetRawText(), t, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Tooltip, Header and Range drop their arguments here. Unity's versions keep them in public
    /// fields (tooltip, header, min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one or two required types can be given here. Unity's RequireComponent also has a
        /// three-type constructor and field (m_Type2).
        /// </summary>
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}

namespace AOT
{
    /// <summary>Marks a static method that native code calls back (IL2CPP needs it; .NET does not).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
