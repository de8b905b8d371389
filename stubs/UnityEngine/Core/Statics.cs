// Stand-in for Unity's static services: Time (virtual, frame-stepped), Application (Quit and OpenURL
// are recorded), Debug (printed, and raised through Application.logMessageReceived), Cursor, Screen,
// SystemInfo and PlayerPrefs (kept in a file whose path is the PLAYERPREFS_PATH setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static double elapsed, realtime;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float time => (float)elapsed;
        public static double timeAsDouble => elapsed;
        /// <summary>
        /// Grows only by the frame steps given to Advance, not by the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)realtime;
        public static int frameCount { get; private set; }

        internal static void Reset(float frame)
        {
            elapsed = realtime = 0;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = frame;
            unscaledDeltaTime = frame;
        }

        internal static void Advance(float frame)
        {
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            elapsed += deltaTime;
            realtime += frame;
            frameCount++;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32,
        Stadia = 34, PS5 = 44
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public static readonly List<string> openedUrls = new List<string>();
        public static int quitCount;
        // The UNITY_PLATFORM setting (a RuntimePlatform name) plays another build; LinuxPlayer by default.
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed at true in this stub, while Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "game-data");
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Counts the call and raises quitting, but the process goes on running, while a Unity
        /// player shuts down.
        /// </summary>
        public static void Quit()
        {
            quitCount++;
            quitting?.Invoke();
        }
        /// <summary>
        /// Only records the address, while Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => openedUrls.Add(url);

        internal static void Log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed at false in this stub, while Unity gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static bool Quiet { get; set; } = Environment.GetEnvironmentVariable("UNITY_LOG") == "off";

        static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            if (!Quiet) Console.Error.WriteLine("[" + type + "] " + text);
            Application.Log(text, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public int refreshRate => (int)refreshRateRatio.value;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Reports the window size at a fixed 60 Hz, while Unity's currentResolution is the
        /// display's mode, which can differ from Screen.width and height in a window.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName.ToLowerInvariant();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath =>
            Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once, while Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
        public static void SetInt(string key, int value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
    }
}

namespace UnityEngine
{
    public enum SystemLanguage { English }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
