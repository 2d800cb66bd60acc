// Stand-in for the Unity engine: value types, rendering placeholders, sound, input, time,
// PlayerPrefs and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// Compares exactly, unlike Unity's Vector2 ==, which treats vectors whose difference is
        /// tiny as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly Vector3 one = new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        // Nearly equal colours compare equal, as in the engine.
        public static bool operator ==(Color x, Color y)
        {
            float r = x.r - y.r, g = x.g - y.g, b = x.b - y.b, a = x.a - y.a;
            return r * r + g * g + b * b + a * a < 1e-10f;
        }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
    }

    /// <summary>Blank placeholder for art: a name and a colour.</summary>
    public class Material : Object
    {
        public Color color = Color.white;
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component { public Material material = new Material("Default-Material"); }
    public class BoxCollider : Behaviour { }
    public class TextMesh : Component { public string text = string.Empty; }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Playing is logged with the clip and volume.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Debug.Log("Sound: " + clip.name + " volume " + volumeScale.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();
        public static int Range(int min, int max) { return source.Next(min, max); }
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return realtimeSinceStartup - Engine.levelLoadTime; } }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Answers what the host set for this frame.</summary>
    public static class Input
    {
        internal static bool buttonDown, buttonHeld;
        /// <summary>
        /// Any button other than 0 always reads false here, while Unity reports the other mouse
        /// buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && buttonDown; }
        public static bool GetMouseButton(int button) { return button == 0 && buttonHeld; }
    }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class RPC : Attribute { }

    /// <summary>Kept in the JSON file named by the UNITY_PREFS setting, in memory without it.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("UNITY_PREFS");
                if (values == null)
                    values = !string.IsNullOrEmpty(file) && File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            string file = Environment.GetEnvironmentVariable("UNITY_PREFS");
            // Writes the file on every set, unlike Unity, which writes to disk on Save or on quit.
            if (!string.IsNullOrEmpty(file)) File.WriteAllText(file, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key) { return Values.TryGetValue(key, out var v) ? v : string.Empty; }
        public static void SetString(string key, string value) { Set(key, value); }
        /// <summary>
        /// Parses whatever string is stored, so a key set by SetString to a non-number throws
        /// FormatException, unlike Unity, which keeps types apart and returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        /// <summary>
        /// Clears memory only, and the file keeps its keys until the next set overwrites it, unlike
        /// Unity, which removes them from storage.
        /// </summary>
        public static void DeleteAll() { values = new Dictionary<string, string>(); }
    }

    public static class Application
    {
        public static int loadedLevel { get { return Engine.SceneNames.IndexOf(Engine.LoadedScene); } }
        public static string loadedLevelName { get { return Engine.LoadedScene; } }
        public static void LoadLevel(int index) { Engine.LoadScene(Engine.SceneNames[index]); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadScene(string name) { Engine.LoadScene(name); }
    }
}
