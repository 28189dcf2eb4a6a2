// Stand-in for the Unity engine's Time, Random, Debug, Application, JsonUtility, Resources and audio types (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f;

        public static float timeScale
        {
            get => s_timeScale;
            set { if (value < 0f) { Debug.LogError("Time.timeScale can't be negative."); return; } s_timeScale = value; }
        }
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : unscaledDeltaTime * s_timeScaleAtFrame;
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)TimeD;
        internal static double TimeD => s_inFixedStep ? s_fixedTime : s_time;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        internal static float s_timeScaleAtFrame = 1f;

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            s_timeScaleAtFrame = s_timeScale;
            unscaledDeltaTime = frameTime;
            s_unscaledTime += frameTime;
            s_time += frameTime * s_timeScale;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = 0;
            s_timeScale = s_timeScaleAtFrame = 1f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            s_inFixedStep = false;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0 on the .NET generator, so every run repeats one sequence and no seed gives
        /// Unity's numbers; Unity seeds its own generator differently on each launch.
        /// </summary>
        static System.Random s_rng = new System.Random(0);

        public static void InitState(int seed) => s_rng = new System.Random(seed);
        // Inclusive of both ends.
        public static float value => (float)(s_rng.Next(0, 16777217) / 16777216.0);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            return minInclusive < maxExclusive ? s_rng.Next(minInclusive, maxExclusive) : s_rng.Next(maxExclusive + 1, minInclusive + 1);
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(s_rng.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }
    }

    public static class Debug
    {
        // Every line printed, for tests; cleared on Engine.Resetting.
        public static readonly List<string> Lines = new List<string>();

        static void Write(string level, object message)
        {
            string line = $"[{level}] {(message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture))}";
            lock (Lines) Lines.Add(line);
            Console.Out.WriteLine(line);
        }

        public static void Log(object message) => Write("Log", message);
        /// <summary>
        /// The context is dropped; Unity uses it only to link the message to that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            while (exception is TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            var frame = new System.Diagnostics.StackTrace(exception).GetFrame(0)?.GetMethod();
            string at = frame != null ? $" (at {frame.DeclaringType?.FullName}.{frame.Name})" : "";
            Write("Exception", $"{exception.GetType().Name}: {exception.Message}{at}");
        }
        /// <summary>
        /// Draws nothing; Unity shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        /// <summary>
        /// Comes from an environment variable or else a folder under the user's home, not Unity's
        /// per-platform, per-application folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                return !string.IsNullOrEmpty(dir) ? dir
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".colony-game");
            }
        }
        /// <summary>
        /// Fixed at true; Unity reports false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        // There is no player to close: the host sees the request and stops.
        public static void Quit() => Engine.QuitRequested = true;
    }

    // JSON of the fields the engine serializes (public or [SerializeField], not [NonSerialized]); no properties.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFieldsOnly } },
        };
        static readonly JsonSerializerOptions s_pretty = new JsonSerializerOptions(s_options) { WriteIndented = true };

        static void UnityFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute), false))
                    info.Properties.RemoveAt(i);
            // Only private fields declared on the type itself are found with these flags, so
            // [SerializeField] fields of a base class are left out, while Unity writes them.
            foreach (var f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = o => f.GetValue(o);
                p.Set = (o, v) => f.SetValue(o, v);
                info.Properties.Add(p);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_pretty : s_options);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, s_options);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    // Loads `<app folder>/Resources/<path>.<any extension>` (text assets only).
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            if (s_cache.TryGetValue(path, out var hit)) return hit as T;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            string match = Directory.GetFiles(dir, file + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (match == null) return null;
            var asset = new TextAsset(File.ReadAllText(match)) { name = file };
            s_cache[path] = asset;
            return asset as T;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        AudioClip() { }
    }

    // No audio device: each sound played is printed as one line and kept in Played.
    public sealed class AudioSource : Behaviour
    {
        public static readonly List<string> Played = new List<string>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        [NonSerialized] bool _playing;
        [NonSerialized] double _startedAt;

        public bool isPlaying => _playing && clip != null && (loop || Time.s_unscaledTime - _startedAt < clip.length / Math.Max(Math.Abs(pitch), 1e-3f));

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        static void Report(string line)
        {
            Played.Add(line);
            Console.Out.WriteLine(line);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            Report(string.Format(CultureInfo.InvariantCulture, "[Audio] sfx {0} volume={1:F2} pitch={2:F2}", clip.name, volume * volumeScale, pitch));
        }

        public void Play()
        {
            if (clip == null || !CanPlay()) return;
            _playing = true;
            _startedAt = Time.s_unscaledTime;
            Report(string.Format(CultureInfo.InvariantCulture, "[Audio] music {0} volume={1:F2} loop={2}", clip.name, volume, loop ? "true" : "false"));
        }

        public void Stop() => _playing = false;
    }
}
