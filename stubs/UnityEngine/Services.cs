// Stand-in for UnityEngine (the Unity engine): Time, Input, Screen, Application, Debug, PlayerPrefs and Physics2D's layer matrix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float time { get { return (float)Engine.s_time; } }
        public static float realtimeSinceStartup { get { return (float)Engine.s_unscaledTime; } }
        public static int frameCount { get { return Engine.s_frame; } }
    }

    public static class Input
    {
        /// <summary>The pointer's screen position in pixels (Engine.SetPointer).</summary>
        public static Vector3 mousePosition { get { return Engine.PointerPosition; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1125 by 2436 in this stub, whereas Unity reports the
        /// current screen or window size.
        /// </summary>
        public static int width { get { return 1125; } }
        public static int height { get { return 2436; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The bundle id; it follows the product ids in IAPController.</summary>
        public static string identifier { get; } = "com.miterix.tc4";

        public static string dataPath { get { return AppContext.BaseDirectory; } }

        /// <summary>Setting it (re)loads PlayerPrefs from &lt;path&gt;/PlayerPrefs.json.</summary>
        public static string persistentDataPath
        {
            get { return s_persistentDataPath; }
            // Unity's persistentDataPath is read-only, but this stub adds a setter.
            set
            {
                s_persistentDataPath = value;
                PlayerPrefs.Load();
            }
        }

        /// <summary>
        /// This stub always reports a local-area connection, whereas Unity reports the device's
        /// current reachability, including NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static void OpenURL(string _url)
        {
            // Only logs the URL here, whereas Unity opens it in the system's browser.
            Debug.Log("OpenURL: " + _url);
        }
    }

    /// <summary>Log lines go to Engine.Log; an exception also goes to standard error.</summary>
    public static class Debug
    {
        /// <summary>
        /// Always false in this stub, whereas Unity returns true in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object _message)
        {
            Engine.AddLog(_message + string.Empty);
        }

        public static void LogFormat(string _format, params object[] _args)
        {
            Engine.AddLog(string.Format(_format, _args));
        }

        public static void LogWarning(object _message)
        {
            Engine.AddLog("Warning: " + _message);
        }

        public static void LogError(object _message)
        {
            Engine.AddLog("Error: " + _message);
        }

        public static void LogException(Exception _exception)
        {
            Engine.s_exceptionCount++;
            Engine.AddLog("Exception: " + _exception.GetType().Name + ": " + _exception.Message);
            Console.Error.WriteLine(_exception);
        }
    }

    /// <summary>Kept in memory and in Application.persistentDataPath/PlayerPrefs.json (written by Save).</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> s_ints = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        public static int GetInt(string _key, int _default = 0) { return s_ints.TryGetValue(_key, out int v) ? v : _default; }
        public static string GetString(string _key, string _default = "") { return s_strings.TryGetValue(_key, out string v) ? v : _default; }

        public static void SetInt(string _key, int _value)
        {
            DeleteKey(_key);
            s_ints[_key] = _value;
        }

        public static void SetString(string _key, string _value)
        {
            DeleteKey(_key);
            s_strings[_key] = _value;
        }

        public static bool HasKey(string _key)
        {
            return s_ints.ContainsKey(_key) || s_strings.ContainsKey(_key);
        }

        public static void DeleteKey(string _key)
        {
            s_ints.Remove(_key);
            s_strings.Remove(_key);
        }

        public static void Save()
        {
            JsonObject root = new JsonObject();
            JsonObject ints = new JsonObject(), strings = new JsonObject();
            foreach (KeyValuePair<string, int> p in s_ints)
                ints[p.Key] = p.Value;
            foreach (KeyValuePair<string, string> p in s_strings)
                strings[p.Key] = p.Value;
            root["ints"] = ints;
            root["strings"] = strings;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void Load()
        {
            s_ints.Clear();
            s_strings.Clear();
            if (!File.Exists(FilePath))
                return;
            JsonNode root = JsonNode.Parse(File.ReadAllText(FilePath));
            foreach (KeyValuePair<string, JsonNode> p in root["ints"]?.AsObject() ?? new JsonObject())
                s_ints[p.Key] = p.Value.GetValue<int>();
            foreach (KeyValuePair<string, JsonNode> p in root["strings"]?.AsObject() ?? new JsonObject())
                s_strings[p.Key] = p.Value.GetValue<string>();
        }
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> s_ignored = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int _layer1, int _layer2, bool _ignore = true)
        {
            (int, int) key = (Math.Min(_layer1, _layer2), Math.Max(_layer1, _layer2));
            if (_ignore)
                s_ignored.Add(key);
            else
                s_ignored.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int _layer1, int _layer2)
        {
            return s_ignored.Contains((Math.Min(_layer1, _layer2), Math.Max(_layer1, _layer2)));
        }
    }
}
