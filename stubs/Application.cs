// Stand-in for the Unity engine (UnityEngine), not Unity itself: Application, SystemInfo, PlayerPrefs, Debug,
// Random, Mathf, Time, Screen and the plain value and asset types. There is no renderer: textures, sprites,
// styles and clips hold nothing but what ImageLoad needs. Only the members that src/ and example/ call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        // The OS this runs on; a host may set OSXPlayer so that the macOS branches run.
        public static RuntimePlatform platform = HostPlatform;

        internal static RuntimePlatform HostPlatform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate = -1;

        // The version the build sets (Directory.Build.props).
        public static string version =>
            typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];

        // A per-user data folder like Unity's on Linux, under XDG_CONFIG_HOME when that is set.
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                string path = Path.Combine(config, "unity3d", "PatchScript", "Launcher");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Ends the player after the frame; the player saves the preferences as its loop ends.
        public static void Quit() => EngineLoop.quitRequested = true;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            try { Process.Start("xdg-open", "\"" + url + "\""); }
            catch (Exception e) { Debug.LogError("OpenURL failed: " + e.Message); }
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem = Environment.OSVersion.ToString();
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> prefs;

        static string File => Path.Combine(Application.persistentDataPath, "prefs");

        // Kept in a file of lines: kind, key and the value in base64, since values hold new lines.
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (System.IO.File.Exists(File))
                {
                    foreach (string[] f in System.IO.File.ReadAllLines(File).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                    {
                        string value = Encoding.UTF8.GetString(Convert.FromBase64String(f[2]));
                        prefs[f[1]] = f[0] == "i" ? (object)int.Parse(value) : value;
                    }
                }
                return prefs;
            }
        }

        public static string GetString(string key) => Prefs.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key) => Prefs.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void DeleteKey(string key) => Prefs.Remove(key);

        public static void Save()
        {
            System.IO.File.WriteAllLines(File, Prefs.Select(p => (p.Value is int ? "i" : "s") + "\t" + p.Key + "\t" +
                Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Value.ToString()))));
        }
    }

    public static class Debug
    {
        public static Action<string> logged;

        public static void Log(object message) => Write(message?.ToString());
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception e) => Write("Exception: " + e);

        static void Write(string line)
        {
            Console.WriteLine(line);
            logged?.Invoke(line);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        // As in Unity: max is left out, and min comes back when they are equal.
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        // No effect: there is no renderer.
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Takes the size from PNG or JPEG bytes; any other bytes are refused.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return false;
        }

        static int BigEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class GUIStyle { }
    public class GUISkin : Object { }
    public class AudioClip : Object { }
}
