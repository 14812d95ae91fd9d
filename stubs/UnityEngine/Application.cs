// Stand-in for the Unity engine: Application, QualitySettings, SystemInfo, PlayerPrefs (kept in a file) and Debug
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// This is a fixed value; Unity returns the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }

        public static void Quit()
        {
            // Nothing stops here: the flag is only set and the prefs are flushed, while Unity's
            // Quit closes a built player.
            EngineHost.QuitRequested = true;
            PlayerPrefs.Flush();
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device (" + Environment.OSVersion.Platform + ")"; } }
    }

    public static class PlayerPrefs
    {
        // Each value is kept as its type letter (i, f, s) followed by its text.
        private static Dictionary<string, string> values = new Dictionary<string, string>();
        private static string path;
        private static bool dirty;

        internal static void Open(string prefsPath)
        {
            Flush();
            path = prefsPath;
            values = path != null && File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
            dirty = false;
        }

        internal static void Flush()
        {
            if (dirty && path != null)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            dirty = false;
        }

        private static void Set(string key, char type, string text)
        {
            values[key] = type + text;
            dirty = true;
        }

        private static string Get(string key, char type)
        {
            string v;
            return values.TryGetValue(key, out v) && v[0] == type ? v.Substring(1) : null;
        }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value); }
        public static void Save() { Flush(); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, 'f');
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, 's') ?? defaultValue;
        }

        public static void DeleteKey(string key)
        {
            dirty |= values.Remove(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            string s = message == null ? "Null" : message.ToString();
            Add(s);
            if (!EngineHost.Quiet)
            {
                Console.WriteLine(s);
            }
        }

        public static void LogError(object message)
        {
            Add("Error: " + message);
            Console.Error.WriteLine("Error: " + message);
        }

        private static void Add(string s)
        {
            EngineHost.Log.Add(s);
            if (EngineHost.Log.Count > 2000)
            {
                EngineHost.Log.RemoveRange(0, 1000);
            }
        }

        /// <summary>
        /// This draws nothing, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }

        /// <summary>
        /// This draws nothing, while Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f)
        {
        }
    }
}
