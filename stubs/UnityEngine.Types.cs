// Stand-in for the Unity engine (UnityEngine): application, time, input, player prefs, resources,
// console, maths and the plain data types (vectors, meshes, materials, textures) that the scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath = "";
        public static string dataPath = "";
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static string loadedLevelName { get { return Engine.loadedscene; } }

        public static void LoadLevel(string name) { Engine.RequestScene(name, null); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RequestScene(name, op);
            return op;
        }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { Console.WriteLine("Quit"); Engine.quit = true; }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// Here this equals game time, unlike Unity, where it is real time since start-up.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        /// <summary>
        /// This is fixed at 1/targetFrameRate, or 1/60 when no rate is set. Unity measures each
        /// frame's actual duration.
        /// </summary>
        public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); } }
    }

    public enum KeyCode
    {
        None, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>Keys and taps that the host hands in between frames; each is seen from the next frame on.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static HashSet<KeyCode> nextdown = new HashSet<KeyCode>(), nextup = new HashSet<KeyCode>();
        static bool tap, nexttap;

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && tap; }

        public static void Press(KeyCode key) { nextdown.Add(key); }
        public static void Release(KeyCode key) { nextup.Add(key); }
        public static void Tap() { nexttap = true; }

        internal static void BeginFrame()
        {
            down = nextdown;
            up = nextup;
            tap = nexttap;
            nextdown = new HashSet<KeyCode>();
            nextup = new HashSet<KeyCode>();
            nexttap = false;
            held.UnionWith(down);
            held.ExceptWith(up);
        }
        internal static void Clear()
        {
            held.Clear();
            nextdown.Clear();
            nextup.Clear();
            nexttap = false;
        }
    }

    /// <summary>Read from key=value lines in persistentDataPath/playerprefs.txt.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> cache;
        static Dictionary<string, string> prefs
        {
            get
            {
                if (cache != null) return cache;
                cache = new Dictionary<string, string>();
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                        cache[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                return cache;
            }
        }
        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static int GetInt(string key) { return int.TryParse(prefs.GetValueOrDefault(key), out int v) ? v : 0; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Engine.Load(path); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
        public static void Break() { }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int seed { set { random = new System.Random(value); } }
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// The size here is fixed, unlike Unity, where it reports the real screen's size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
        public static int sleepTimeout;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>
        /// These do nothing here. Unity computes the normals and bounds from the vertices.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            colors = new Dictionary<string, Color>(source.colors);
        }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors.GetValueOrDefault(propertyName); }
    }

    public class Renderer : Component
    {
        Material m_material;
        public Material sharedMaterial = new Material();
        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get { return m_material ?? (m_material = new Material(sharedMaterial)); }
            set { m_material = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public byte[] data = new byte[0];
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// This keeps the bytes as given, returns true for any non-empty data, and leaves width and
        /// height unchanged. Unity decodes PNG or JPG data and resizes the texture to the image.
        /// </summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            return bytes.Length > 0;
        }
    }
}
