// Stand-in for the Unity engine: time, input, logging, application, screen, attributes,
// layers, JSON, global illumination, profiler and assertions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, realtime;

        public static float time { get { return (float)t; } }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            // There is no cap here, whereas Unity clamps deltaTime to Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            t += deltaTime;
            realtime += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            t = realtime = 0;
            deltaTime = 0;
            timeScale = 1;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, LeftShift, LeftControl, RightControl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    // The host gives the keys of a frame: each is held and pressed in that frame.
    public static class Input
    {
        public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
        /// <summary>
        /// An unknown key name gives false here, whereas Unity throws an ArgumentException.
        /// </summary>
        public static bool GetKey(string name) { return EngineHost.keys.Contains(name.ToLowerInvariant()); }
        public static bool GetKeyDown(KeyCode key) { return GetKey(key); }
        public static bool GetKeyDown(string name) { return GetKey(name); }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(object message)
        {
            lock (gate) Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void Log(object message) { Write(message); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(message); }
        public static void LogError(object message) { Write(message); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/'); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable and start at 1920 by 1080 here. Unity's are read-only and report the
        /// actual screen or window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public struct LayerMask
    {
        // Layers the host declared; -1 for an unknown name.
        public static int NameToLayer(string layerName)
        {
            return EngineHost.layers.TryGetValue(layerName, out int i) ? i : -1;
        }
    }

    public static class DynamicGI
    {
        public static void SetEmissive(Renderer renderer, Color color)
        {
            if (renderer) renderer.emissiveColor = color;
        }
    }

    // Fields only: public ones and [SerializeField] ones, DateTime left out; handed to Newtonsoft.Json.
    public static class JsonUtility
    {
        class Fields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                // Readonly fields are included, and no field's type needs [Serializable]. Unity's
                // JsonUtility leaves out readonly fields and fields of types not marked
                // [Serializable].
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    list.InsertRange(0, Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.FieldType != typeof(DateTime)));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Fields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
    }
}

namespace UnityEngine.Profiling
{
    // While enabled with the binary log on, the player loop appends a line per frame to logFile.
    public static class Profiler
    {
        public static string logFile;
        public static bool enableBinaryLog, enabled;
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            // This is a plain Exception, thrown in every build. Unity throws an AssertionException
            // and leaves the call out unless UNITY_ASSERTIONS is defined.
            if (!condition) throw new Exception(message ?? "Assertion failed");
        }
    }
}
