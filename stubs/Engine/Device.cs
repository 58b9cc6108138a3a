// Stand-in for Unity's device and platform services: Debug, Application, RuntimePlatform, PlayerPrefs
// (a JSON file named by PLAYERPREFS_PATH), SystemInfo, GUIUtility (clipboard), Handheld and the
// Android Java bridge (only the vibrator).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes to standard output (Console.Out as it is at each call), one line each.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        /// <summary>
        /// Warnings only print a plain line to standard output in this stub, unlike Unity, which
        /// records them at warning level in its log.
        /// </summary>
        public static void LogWarning(object message)
        {
            Log(message);
        }

        /// <summary>
        /// Errors print the same plain line as Log in this stub, while Unity records them at error
        /// level.
        /// </summary>
        public static void LogError(object message)
        {
            Log(message);
        }

        public static void LogException(Exception exception)
        {
            Engine.LogException(exception);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at Android in this stub, unlike Unity, which reports the platform the player
        /// really runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always false in this stub, whereas Unity gives true inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        /// <summary>
        /// Set by the host.
        /// </summary>
        public static string version { get; set; } = "1.0";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only prints the URL here, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("[url] " + url);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A hash of the machine's name: the same on every run on this machine.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Derived from a hash of the machine name in this stub, whereas Unity takes the
                // identifier from the device or operating system.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// The host's clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Handheld
    {
        /// <summary>
        /// Only prints a line here, unlike Unity, which vibrates the device.
        /// </summary>
        public static void Vibrate()
        {
            Console.Out.WriteLine("[vibrate] default");
        }
    }

    /// <summary>
    /// Only what reaches the vibrator: UnityPlayer.currentActivity.getSystemService("vibrator") and its
    /// vibrate(ms), which logs "[vibrate] ms ms".
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string kind;

        /// <summary>
        /// The arguments are ignored and no Java object is made, unlike Unity, which calls the Java
        /// constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            kind = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            if (kind == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            }
            return default(T);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getSystemService" && args.Length == 1 && "vibrator".Equals(args[0]) && typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("android.os.Vibrator");
            }
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            if (kind == "android.os.Vibrator" && methodName == "vibrate" && args.Length == 1)
            {
                Console.Out.WriteLine("[vibrate] " + Convert.ToInt64(args[0]) + " ms");
            }
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }

    /// <summary>
    /// Kept in memory and written by Save to the JSON file named by PLAYERPREFS_PATH (default
    /// playerprefs.json in the current folder), read again when the engine is reset or first used.
    /// A key holds one value; reading it as another type gives the default.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string path;

        private sealed class FileData
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        internal static void Load()
        {
            path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            if (string.IsNullOrEmpty(path))
            {
                path = "playerprefs.json";
            }
            values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                var data = JsonSerializer.Deserialize<FileData>(File.ReadAllText(path));
                foreach (var pair in data.ints)
                {
                    values[pair.Key] = pair.Value;
                }
                foreach (var pair in data.floats)
                {
                    values[pair.Key] = pair.Value;
                }
                foreach (var pair in data.strings)
                {
                    values[pair.Key] = pair.Value;
                }
            }
            catch (JsonException e)
            {
                Engine.LogError("PlayerPrefs file " + path + " could not be read: " + e.Message);
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    Load();
                }
                return values;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T typed ? typed : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var data = new FileData();
            foreach (var pair in Values)
            {
                if (pair.Value is int i)
                {
                    data.ints[pair.Key] = i;
                }
                else if (pair.Value is float f)
                {
                    data.floats[pair.Key] = f;
                }
                else
                {
                    data.strings[pair.Key] = (string)pair.Value;
                }
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
