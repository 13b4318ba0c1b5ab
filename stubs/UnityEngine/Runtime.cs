// Stand-in for the Unity engine (UnityEngine): Application, Debug, PlayerPrefs, SystemInfo, Screen, WWW, AsyncOperation. Not the engine; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum SystemLanguage { English, German, Unknown }

    public static class Application
    {
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static void LoadLevel(string name) { EngineLoop.pendingLevel = name; EngineLoop.pendingOp = null; }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            EngineLoop.pendingLevel = name;
            return EngineLoop.pendingOp = new AsyncOperation();
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        internal static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest = true) { }
    }

    // Kept as Unity keeps them on the device: Save() writes them to this device's file beside the program, read back when the game starts.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static PlayerPrefs() => Load();
        static string FilePath => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs-" + SystemInfo.deviceUniqueIdentifier + ".json");
        // What the last Save() wrote; each value is stored with its type's name, as the getters tell int, float and string apart.
        internal static void Load() => values = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)).ToDictionary(e => e.Key, e => Convert.ChangeType(e.Value[1], Type.GetType(e.Value[0]), CultureInfo.InvariantCulture))
            : new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() { values.Clear(); File.Delete(FilePath); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(values.ToDictionary(e => e.Key, e => new[] { e.Value.GetType().FullName, Convert.ToString(e.Value, CultureInfo.InvariantCulture) })));
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                try { id = File.ReadAllText("/etc/machine-id").Trim(); } catch (Exception) { }
                if (string.IsNullOrEmpty(id)) id = Environment.MachineName;
                var sha = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(id));
                return Convert.ToHexString(sha).ToLowerInvariant();
            }
        }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                    sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    /// <summary>A real HTTP request in the background (GET, or POST with a form).</summary>
    public sealed class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] result;
        string failure;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r = form == null ? await client.GetAsync(url)
                        : await client.PostAsync(url, new ByteArrayContent(form.data) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } });
                    byte[] body = await r.Content.ReadAsByteArrayAsync();
                    if (r.IsSuccessStatusCode) result = body; else failure = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { failure = e.Message; }
            });
        }

        public string url { get; }
        public bool isDone => task.IsCompleted;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone ? result ?? new byte[0] : null;
        public string text => isDone ? Encoding.UTF8.GetString(bytes) : null;
    }
}
