// Stand-in for the Unity engine: logging, application, screen, device, player prefs, JSON and the
// attributes, written from the game's calls. PlayerPrefs keep their values in a JSON file under
// Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public enum SystemLanguage
    {
        English,
        Russian
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            write(exception, LogType.Exception);
        }

        private static void write(object message, LogType type)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // Only exceptions pass a stack trace to logMessageReceived; for other messages it is
            // empty, where Unity passes one by default.
            Application.RaiseLog(text, type == LogType.Exception ? ((Exception)message).StackTrace ?? string.Empty : string.Empty, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _persistentDataPath;

        public static event LogCallback logMessageReceived;

        public static string version
        {
            // A fixed version string, where Unity returns the one set in the player settings.
            get { return "1.0"; }
        }

        /// <summary>Where PlayerPrefs are kept; a host may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get { return _persistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tower-defence"); }
            set { _persistentDataPath = value; }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Built from the machine name and settable, unlike Unity's read-only device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = "device-" + Environment.MachineName.ToLowerInvariant();
    }

    public static class PlayerPrefs
    {
        private static JObject _values;
        private static string _loadedFrom;

        private static string file
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static JObject values
        {
            get
            {
                if (_values == null || _loadedFrom != file)
                {
                    _loadedFrom = file;
                    _values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                }
                return _values;
            }
        }

        public static bool HasKey(string key)
        {
            return values[key] != null;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return HasKey(key) ? values.Value<int>(key) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return HasKey(key) ? values.Value<string>(key) : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>
        /// Changes reach the file only through Save; Unity also writes the prefs when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, values.ToString());
        }
    }

    /// <summary>Reads JSON with the engine's rules: public fields and [SerializeField] fields only.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new FieldsResolver() };

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        private class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}

namespace UnityEngine.Assertions
{
    // The game imports this namespace and calls nothing in it.
    public static class Assert
    {
    }
}

namespace UnityEngine.Sprites
{
    // The game imports this namespace and calls nothing in it.
    public static class DataUtility
    {
    }
}
