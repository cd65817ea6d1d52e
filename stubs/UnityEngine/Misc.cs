// Stand-in for the engine: time, input, saved settings, the application and device, and the components that the
// scripts only set and read (sound, cameras, lights, renderers, text meshes, detail levels, textures, animators).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time, deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        /// <summary>Stand-in only: the host releases a key; GetKeyUp sees it until the frame ends.</summary>
        public static void ReleaseKey(KeyCode key) { released.Add(key); }
    }

    /// <summary>Settings saved to PlayerPrefs.txt in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)).ToDictionary(p => p[0], p => p[1])
                    : new Dictionary<string, string>();
                return values;
            }
        }

        internal static void Reload() { values = null; }

        static string Get(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return int.Parse(Get("i" + key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }
        public static float GetFloat(string key, float defaultValue = 0) { return float.Parse(Get("f" + key, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") { return Get("s" + key, defaultValue); }
        public static void SetInt(string key, int value) { Values["i" + key] = value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values["f" + key] = value.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values["s" + key] = value; }

        /// <summary>
        /// Nothing reaches the file except through Save, unlike Unity, which also writes the
        /// settings when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Application
    {
        /// <summary>Set by the host: the folder for saved settings and files.</summary>
        public static string persistentDataPath = ".";
        public static bool isEditor = false;
        /// <summary>Stand-in only: set by Quit, read by the host to end.</summary>
        public static bool quitRequested;

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit() { quitRequested = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed height, where Unity reports the real screen's.
        /// </summary>
        public static int height = 720;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public class AudioClip : Object { }

    /// <summary>A played clip prints its name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { Console.WriteLine("Sound: " + clip); }

        public void Play() { Console.WriteLine("Sound: " + clip); }

        public void Stop() { }
    }

    public class Camera : Behaviour { }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class QualitySettings
    {
        public static int antiAliasing;
        public static ShadowResolution shadowResolution;
        public static float shadowDistance;
    }

    /// <summary>Colours by property name; material.color is "_Color".</summary>
    public class Material
    {
        readonly Dictionary<string, Color> colors;

        public Material() { colors = new Dictionary<string, Color>(); }
        public Material(Material source) { colors = new Dictionary<string, Color>(source.colors); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(1, 1, 1);
        }
    }

    public class Renderer : Component
    {
        Material shared = new Material();
        [NonSerialized] bool ownMaterial;

        /// <summary>Like the engine, the first use gives this renderer a copy of its own.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) shared = new Material(shared);
                ownMaterial = true;
                return shared;
            }
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class LODGroup : Component
    {
        /// <summary>Stand-in only: the level last forced, -1 for none.</summary>
        public int forcedLOD = -1;

        public void ForceLOD(int index) { forcedLOD = index; }
    }

    public class Texture2D : Object
    {
        readonly int width, height;
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>A PNG of the pixels: 8-bit RGBA rows, top row first, in one zlib stream.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)(Mathf.Clamp(v, 0f, 1f) * 255));
                }
            }
            var deflated = new MemoryStream();
            deflated.Write(new byte[] { 0x78, 0x01 }, 0, 2);
            using (var z = new DeflateStream(deflated, CompressionMode.Compress, true)) z.Write(raw.ToArray(), 0, (int)raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw.ToArray())
            {
                a = (a + v) % 65521;
                b = (b + a) % 65521;
            }
            deflated.Write(BigEndian(b << 16 | a), 0, 4);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", deflated.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = type.Select(ch => (byte)ch).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte v in body)
            {
                crc ^= v;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ crc >> 1 : crc >> 1;
            }
            png.Write(BigEndian((uint)data.Length), 0, 4);
            png.Write(body, 0, body.Length);
            png.Write(BigEndian(~crc), 0, 4);
        }
    }

    public enum TouchScreenKeyboardType { Default }

    /// <summary>The host fills in text and sets done.</summary>
    public class TouchScreenKeyboard
    {
        public string text;
        public bool done;

        /// <summary>
        /// keyboardType is ignored and no keyboard appears; done stays false until the host sets
        /// it.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard { text = text };
        }
    }

    /// <summary>The device's bridge: each call prints itself; what a call or GetStatic answers is named after it.</summary>
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        T Answer<T>(string member, object[] args)
        {
            if (args != null) Console.WriteLine("Android: " + className + "." + member + "(" + string.Join(", ", args) + ")");
            object value = typeof(T) == typeof(string) ? (object)member : new AndroidJavaObject(className + "." + member);
            return (T)value;
        }

        public void Call(string methodName, params object[] args) { Answer<AndroidJavaObject>(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null); }

        public override string ToString() { return className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public enum AvatarIKHint { LeftKnee, RightKnee }

    public struct AnimatorStateInfo
    {
        /// <summary>No controller runs here, so the state is always 0.</summary>
        public int fullPathHash { get { return 0; } }
    }

    /// <summary>Keeps parameters, triggers and IK goals and weights as values.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void SetTrigger(int id) { values["trigger" + id] = true; }
        public void SetFloat(int id, float value) { values["float" + id] = value; }
        public void SetLookAtWeight(float weight) { values["lookWeight"] = weight; }
        public void SetLookAtPosition(Vector3 position) { values["look"] = position; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { values["positionWeight" + goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { values["rotationWeight" + goal] = value; }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { values["hintWeight" + hint] = value; }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 position) { values["hint" + hint] = position; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { values["position" + goal] = position; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { values["rotation" + goal] = rotation; }

        /// <summary>
        /// Gives back only what SetIKPosition last stored for the goal, or zero, while Unity
        /// returns the goal's current position, animation included.
        /// </summary>
        public Vector3 GetIKPosition(AvatarIKGoal goal)
        {
            object value;
            return values.TryGetValue("position" + goal, out value) ? (Vector3)value : Vector3.zero;
        }
    }
}
