// Stand-in for the Unity engine's SceneManager, Resources, TextAsset and PlayerPrefs (kept in <DataPath>/playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using UnityStub;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadedScene
    {
        public readonly string name;
        public readonly int buildIndex;
        public LoadedScene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public static class SceneManager
    {
        public static LoadedScene GetActiveScene() { return World.Active; }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { World.RequestLoad(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Scenes.s_List.Count) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded."); return; }
            World.RequestLoad(Scenes.s_List[sceneBuildIndex].Key, mode);
        }
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text; }
        public string text { get { return m_Text; } }
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes" };

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object obj;
            if (Assets.TryGet(path, out obj))
            {
                var go = obj as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in s_TextExtensions)
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            // When no asset or text file is found, a texture, sprite or material request gets a
            // blank 1x1 object, cached under the path. Unity returns null for a missing resource.
            Object blank = null;
            if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture)) blank = new Texture2D(1, 1);
            else if (systemTypeInstance == typeof(Sprite)) blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            else if (systemTypeInstance == typeof(Material)) blank = new Material(Shader.Find("Standard"));
            if (blank == null) return null;
            blank.name = Path.GetFileName(path);
            Assets.Cache(path, blank);
            return blank;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;

        static string FilePath { get { return Path.Combine(Engine.DataPath, "playerprefs.json"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values == null)
                    s_Values = File.Exists(FilePath)
                        ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save()
        {
            if (s_Values == null) return;
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(s_Values, Newtonsoft.Json.Formatting.Indented));
        }
        internal static void Reset() { s_Values = null; }
    }
}
