// Stand-in for UnityEngine.Time, Debug, Application, Screen and Cursor (engine): time comes from
// EngineLoop; logs go to Console.Error and to Application.logMessageReceived; paths and screen size
// are set by the host and tests.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static float s_fixedDeltaTime = 0.02f;
        private static float s_timeScale = 1f;

        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float time { get { return (float)EngineLoop.s_time; } }
        public static float fixedTime { get { return (float)EngineLoop.s_fixedTime; } }
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = Math.Max(0f, value); }
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>Stand-in: whether log lines are also written to Console.Error (default true).</summary>
        public static bool EchoToConsole = true;

        /// <summary>
        /// This is always false here, whereas Unity gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (EchoToConsole)
            {
                string prefix = type == LogType.Log ? "" : type.ToString() + ": ";
                Console.Error.WriteLine(prefix + text);
            }
            // The stack trace passed on is the message text for exceptions and empty otherwise,
            // whereas Unity passes a real stack trace.
            Application.RaiseLog(text, type == LogType.Exception ? text : "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        private static string s_streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Raised for every Debug.Log* line (Unity's API; tests capture logs here).</summary>
        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get { return s_persistentDataPath; } }
        public static string streamingAssetsPath { get { return s_streamingAssetsPath; } }

        /// <summary>Stand-in: sets the save root returned by persistentDataPath.</summary>
        public static void SetPersistentDataPath(string path)
        {
            s_persistentDataPath = path;
        }

        /// <summary>Stand-in: sets the folder returned by streamingAssetsPath.</summary>
        public static void SetStreamingAssetsPath(string path)
        {
            s_streamingAssetsPath = path;
        }

        public static void OpenURL(string url)
        {
            // This only logs the URL, whereas Unity opens it.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            // This only logs and the process keeps running, whereas Unity ends the player.
            Debug.Log("Application.Quit");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }

    public static class Screen
    {
        private static int s_width = 1280;
        private static int s_height = 720;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }

        /// <summary>Stand-in: sets the screen size in pixels (default 1280x720).</summary>
        public static void SetSize(int width, int height)
        {
            s_width = width;
            s_height = height;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
