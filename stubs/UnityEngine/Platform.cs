// Stand-in for the Unity engine: time, screen, application, saved preferences, resources, logging and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset() { time = 0; deltaTime = 0; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is fixed at 1280 x 800 in this stub, and the refresh rate below at 60,
        /// unlike Unity, which reports the real window and display.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 800; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>The folder of saved data: $GAME_DATA_PATH, else a folder in the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    dataPath = string.IsNullOrEmpty(env)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".chemistry-game")
                        : env;
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        /// <summary>
        /// This stub always reports LinuxPlayer, unlike Unity, which reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>Reachability as the host sets it; the network is reachable unless told otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// This stub only writes the URL to the loop's output, unlike Unity, which opens it in the
        /// system's handler such as a browser.
        /// </summary>
        public static void OpenURL(string url) { EngineLoop.Output("OpenURL: " + url); }
        /// <summary>
        /// This stub only raises EngineLoop.QuitRequested, unlike Unity, which closes the player.
        /// </summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }

        internal static void Reset()
        {
            dataPath = null;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            runInBackground = false;
        }
    }

    /// <summary>Preferences kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                        }
                }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        /// <summary>
        /// Values are stored untyped here, so a key set with SetString("k", "5") reads back 5 from
        /// GetInt. Unity keeps the stored type and gives the default on a mismatch.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }

        internal static void Reset() { values = null; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return m_Bytes; } }
    }

    /// <summary>Reads the files of the Resources folder beside the program. As in the engine, a path names an
    /// asset without its file extension.</summary>
    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".json", ".bytes" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only TextAsset or plain Object requests load in this stub, and any other type gives
            // null, unlike Unity, which loads every asset type from Resources.
            if (!typeof(TextAsset).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(Object)) return null;
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string ext in extensions)
            {
                string file = Path.Combine(root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
            }
            return null;
        }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; standard error unless the host changes it.</summary>
        public static Action<string> Sink = line => Console.Error.WriteLine(line);

        public static void Log(object message) { Sink("[log] " + message); }
        public static void LogWarning(object message) { Sink("[warning] " + message); }
        public static void LogError(object message) { Sink("[error] " + message); }
        public static void LogException(Exception e)
        {
            EngineLoop.Exceptions.Add(e);
            Sink("[exception] " + e);
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// This stub only writes "Vibrate" to the loop's output, unlike Unity, which vibrates the
        /// device.
        /// </summary>
        public static void Vibrate() { EngineLoop.Output("Vibrate"); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    /// <summary>Input as the host feeds it: keys and axes last one frame, touches are set each frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> pendingAxes = new Dictionary<string, float>(), axes = new Dictionary<string, float>();
        static Touch[] pendingTouches = new Touch[0], currentTouches = new Touch[0];

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }

        /// <summary>Host: a key pressed during the next frame.</summary>
        public static void SimulateKeyDown(KeyCode key) { pendingKeys.Add(key); }
        /// <summary>Host: an axis value (e.g. "Mouse ScrollWheel") during the next frame.</summary>
        public static void SimulateAxis(string axisName, float value) { pendingAxes[axisName] = value; }
        /// <summary>Host: the touches of the next frame.</summary>
        public static void SimulateTouches(params Touch[] next) { pendingTouches = next ?? new Touch[0]; }

        internal static void BeginFrame()
        {
            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            axes.Clear();
            foreach (KeyValuePair<string, float> p in pendingAxes) axes[p.Key] = p.Value;
            pendingAxes.Clear();
            currentTouches = pendingTouches;
            pendingTouches = new Touch[0];
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            keysDown.Clear();
            pendingAxes.Clear();
            axes.Clear();
            pendingTouches = new Touch[0];
            currentTouches = new Touch[0];
        }
    }

    /// <summary>Immediate-mode GUI: what OnGUI drew in the last frame is kept for the host to show and click.</summary>
    public static class GUI
    {
        public sealed class Element
        {
            public string Kind;
            public string Text;
            public Rect Position;
        }

        static List<Element> drawn = new List<Element>(), drawing = new List<Element>();
        static string pendingClick;

        /// <summary>The elements drawn in the last finished frame.</summary>
        public static IReadOnlyList<Element> Drawn { get { return drawn; } }

        /// <summary>Host: the button with this label reports a click in the next frame.</summary>
        public static void Click(string label) { pendingClick = label; }

        public static bool Button(Rect position, string text)
        {
            drawing.Add(new Element { Kind = "Button", Text = text, Position = position });
            // This stub reports a click only when the host named this exact label through Click.
            // It is used up by the first button drawn with that text, unlike Unity, which reacts
            // to the mouse over the rectangle.
            if (pendingClick != text) return false;
            pendingClick = null;
            return true;
        }

        public static string TextArea(Rect position, string text)
        {
            drawing.Add(new Element { Kind = "TextArea", Text = text, Position = position });
            // The text comes back unchanged because this stub takes no typing, unlike Unity's
            // TextArea, which returns the edited text.
            return text;
        }

        internal static void EndFrame()
        {
            drawn = drawing;
            drawing = new List<Element>();
        }

        internal static void Reset()
        {
            drawn = new List<Element>();
            drawing = new List<Element>();
            pendingClick = null;
        }
    }
}
