/*
 * Stand-in for Unity's engine services: time, input, maths types, screen and quality settings,
 * audio volume, application, PlayerPrefs, Resources, Debug, attributes and SceneManager. Only the
 * members the game calls, each doing what Unity does with it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Unlike Unity, where fixedDeltaTime is a settable property, this stub fixes it as a
        /// constant, and deltaTime always returns that same 0.02 instead of the measured frame
        /// time.
        /// </summary>
        public const float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return fixedDeltaTime; } }
    }

    /// <summary>
    /// Unity's KeyCode has many more members and gives Tab the value 9 and Escape 27; here the
    /// three members are numbered 0, 1 and 2.
    /// </summary>
    public enum KeyCode { None, Tab, Escape }

    public enum TouchPhase { Began, Ended }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>
        /// This stub always reports no touches, where Unity counts the fingers on the screen.
        /// </summary>
        public static int touchCount { get { return 0; } }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)rng.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float m = d.magnitude;
            return m <= maxDistanceDelta || m == 0 ? target : current + d * (maxDistanceDelta / m);
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", r, g, b, a); }
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    }

    public class Collider : Component
    {
        /// <summary>
        /// In Unity, bounds is a read-only property computed from the collider in world space; here
        /// it is a plain field that keeps whatever is stored in it.
        /// </summary>
        public Bounds bounds;
    }

    public class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1f;
    }

    public class Animator : MonoBehaviour
    {
        public string state;

        /// <summary>
        /// Unity's Animator derives from Behaviour and starts the named state; this stub only
        /// records the name in state.
        /// </summary>
        public void Play(string stateName) { state = stateName; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The list is fixed here, while Unity lists the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions { get; } = new[] { new Resolution { width = 800, height = 600, refreshRate = 60 },
            new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }

    public static class QualitySettings
    {
        static int level = 3;
        /// <summary>
        /// In Unity these names and the starting level come from the project's quality settings;
        /// here they are fixed.
        /// </summary>
        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel() { return level; }

        public static void SetQualityLevel(int index) { level = Math.Max(0, Math.Min(index, names.Length - 1)); }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public static class Application
    {
        /// <summary>Set by the start (--mobile) for the mobile build's behaviour.</summary>
        public static bool isMobilePlatform { get; set; }

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.Running = false;
        }

        public static void OpenURL(string url)
        {
            // Unity opens the link in a browser; this stub only prints it.
            Console.WriteLine("[browser] open " + url);
        }
    }

    /// <summary>Kept in one file; PLAYERPREFS_FILE points it elsewhere.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? System.IO.Path.Combine(AppContext.BaseDirectory, "playerprefs.txt"); }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('\t')))
                            values[line.Substring(0, line.IndexOf('\t'))] = line.Substring(line.IndexOf('\t') + 1);
                }
                return values;
            }
        }

        /// <summary>Forgets what is in memory, so the next read loads the file again (a new start).</summary>
        public static void Reload() { values = null; }

        public static int GetInt(string key, int defaultValue = 0) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { string v; return Values.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class ScriptableObject : Object
    {
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Unity loads assets of any type; this stub returns only TextAssets read from .txt
            // files and gives null for every other type.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file))
                return null;
            return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }
    }

    public static class Debug
    {
        public static void LogErrorFormat(string format, params object[] args) { Console.WriteLine("[error] " + string.Format(format, args)); }
        public static void LogException(Exception e) { Console.WriteLine("[exception] " + e); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Unity's HeaderAttribute derives from PropertyAttribute and keeps the text; this stub
        /// ignores the argument.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName, false, new AsyncOperation());
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.UnloadScene(sceneName, op);
            return op;
        }
    }
}
