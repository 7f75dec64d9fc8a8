// Stand-in for UnityEngine (Unity engine): PlayerPrefs (one JSON file the host names), Input (set by the host),
// Screen, Application and SceneManager (builds the scene files the host registered in Engine.Scenes).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static string file;
        private static JObject data;

        /// <summary>The file that keeps the prefs; setting it (re)loads them.</summary>
        public static string FilePath {
            get { return file; }
            set {
                file = value;
                data = file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            }
        }

        private static JObject Data { get { return data ?? (data = new JObject()); } }

        public static int GetInt(string key, int defaultValue = 0) { return Data[key] == null ? defaultValue : (int)Data[key]; }
        public static string GetString(string key, string defaultValue = "") { return Data[key] == null ? defaultValue : (string)Data[key]; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        private static void Set(string key, JToken value)
        {
            // Every Set writes the whole file at once. Unity keeps changes in memory until Save or
            // quit.
            Data[key] = value;
            Save();
        }

        public static void Save()
        {
            if (file != null) File.WriteAllText(file, Data.ToString(Formatting.Indented));
        }
    }

    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        private static readonly List<Touch> touches = new List<Touch>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static bool mouseDown;

        public static Vector3 mousePosition;
        /// <summary>
        /// This is false here even when the host adds touches. Unity reports what the device
        /// supports.
        /// </summary>
        public static bool touchSupported { get { return false; } }
        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index) { return touches[index]; }
        /// <summary>
        /// Only button 0 is ever reported down here. Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        /// <summary>Host: a touch for the next frame.</summary>
        public static void AddTouch(Vector2 position, TouchPhase phase) { touches.Add(new Touch { position = position, phase = phase }); }

        /// <summary>Host: the mouse button state and position, kept until changed.</summary>
        public static void SetMouse(bool down, Vector3 position)
        {
            mouseDown = down;
            mousePosition = position;
        }

        /// <summary>Host: a key pressed for the next frame.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        internal static void EndFrame()
        {
            touches.Clear();
            keysDown.Clear();
        }
    }

    public static class Screen
    {
        public static int width = 750;
        public static int height = 1334;
    }

    public static class Application
    {
        /// <summary>Set when the game asked to quit (the host stops).</summary>
        public static bool quitRequested;
        public static void Quit() { quitRequested = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static string active = "";

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }

        internal static void Build(string sceneName)
        {
            foreach (GameObject go in new List<GameObject>(Engine.roots))
                if (!go.keepOnLoad) Engine.DestroyNow(go);
            active = sceneName;
            Prefabs.BuildScene(Engine.Scenes[sceneName]);
        }
    }
}
