// Stand-in for the Unity engine's runtime services: Time, Debug, Application, PlayerPrefs (kept in a
// file), Resources (read from the Resources folder beside the program: text assets, blank sprites and
// prefabs in a plain text form), Input and touches, Camera, Physics2D, and the small components the
// game looks up (Canvas, SpriteRenderer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("ERROR: " + message); }
        public static void LogException(Exception exception)
        {
            Engine.exceptions.Add(exception);
            Console.Error.WriteLine("EXCEPTION: " + exception);
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { Belarusian = 3, English = 10, German = 15, Russian = 30, Ukrainian = 38, Unknown = 42 }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>The language of the environment (LANG), as a phone's system language.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? string.Empty).ToLowerInvariant();
                if (lang.StartsWith("ru")) return SystemLanguage.Russian;
                if (lang.StartsWith("uk")) return SystemLanguage.Ukrainian;
                if (lang.StartsWith("be")) return SystemLanguage.Belarusian;
                if (lang.StartsWith("de")) return SystemLanguage.German;
                if (lang.StartsWith("en")) return SystemLanguage.English;
                return SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static int loadedLevel { get { return Engine.sceneOrder.IndexOf(Engine.activeScene); } }
        public static void LoadLevel(int index) { Engine.RequestScene(Engine.sceneOrder[index]); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file = DefaultPath();

        /// <summary>The save file: $PLAYERPREFS_PATH, else ~/.local/share/chat-story/playerprefs.json; null keeps it in memory.</summary>
        public static string path
        {
            get { return file; }
            set { file = value; values = null; }
        }

        static string DefaultPath()
        {
            string given = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            if (!string.IsNullOrEmpty(given)) return given;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "chat-story", "playerprefs.json");
        }

        static Dictionary<string, string> store
        {
            get
            {
                if (values == null)
                    values = file != null && File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return store.TryGetValue(key, out value) ? value : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static void SetString(string key, string value) { store[key] = value; }
        public static int GetInt(string key, int defaultValue)
        {
            string value;
            int result;
            return store.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static void SetInt(string key, int value) { store[key] = value.ToString(); }
        public static bool HasKey(string key) { return store.ContainsKey(key); }
        public static void DeleteKey(string key) { store.Remove(key); }
        public static void DeleteAll() { store.Clear(); }

        public static void Save()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, JsonSerializer.Serialize(store));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object { }

    public static class Resources
    {
        /// <summary>The folder Resources.Load reads: Resources/ beside the program.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> components = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        static Object Load(string path, Type type)
        {
            string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file);
                Type kind = ext == ".prefab" ? typeof(GameObject) : ext == ".png" ? typeof(Sprite) : typeof(TextAsset);
                if (!type.IsAssignableFrom(kind)) continue;
                Object asset;
                if (!loaded.TryGetValue(file, out asset))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (kind == typeof(Sprite)) asset = new Sprite { name = name };
                    else if (kind == typeof(TextAsset)) asset = new TextAsset { name = name, text = File.ReadAllText(file) };
                    else asset = ReadPrefab(File.ReadAllLines(file));
                    loaded[file] = asset;
                }
                return asset;
            }
            return null;
        }

        /// <summary>A prefab: a line an object, two spaces of indent a level, "name: Component Component".</summary>
        static GameObject ReadPrefab(string[] lines)
        {
            List<GameObject> parents = new List<GameObject>();
            Engine.buildingAsset = true;
            try
            {
                foreach (string line in lines)
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    int depth = (line.Length - line.TrimStart().Length) / 2;
                    string[] parts = line.Trim().Split(new[] { ':' }, 2);
                    GameObject go = new GameObject(parts[0].Trim());
                    foreach (string component in parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        go.AddComponent(ComponentType(component));
                    if (depth > 0) go.transform.SetParent(parents[depth - 1].transform, false);
                    if (parents.Count > depth) parents.RemoveRange(depth, parents.Count - depth);
                    parents.Add(go);
                }
            }
            finally { Engine.buildingAsset = false; }
            return parents[0];
        }

        static Type ComponentType(string name)
        {
            Type found;
            if (components.TryGetValue(name, out found)) return found;
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in assembly.GetTypes())
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t)) found = t;
            if (found == null) throw new InvalidOperationException("No component " + name);
            components[name] = found;
            return found;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Touch[] touches { get { return Engine.touches; } }
        public static Touch GetTouch(int index) { return Engine.touches[index]; }
    }

    /// <summary>An orthographic camera: a hundred screen pixels a world unit, centred on a 1080 x 1920 screen.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + (position - new Vector3(540f, 960f)) / 100f;
        }
    }

    /// <summary>No colliders exist in the stand-in: a ray hits nothing.</summary>
    public struct RaycastHit2D { }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
    }

    public class Canvas : Behaviour { }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}
