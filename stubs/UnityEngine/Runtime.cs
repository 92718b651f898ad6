// Stand-in for the Unity 4 engine's runtime services: Time, Application, Resources/TextAsset, Input/KeyCode, PlayerPrefs (in memory) and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        A = 97, B = 98, D = 100, F = 102, H = 104, I = 105, L = 108, O = 111, Q = 113, R = 114, S = 115, T = 116, W = 119,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
    }

    // Frame time is what PlayerLoop.RunFrame is given, so time is deterministic; realtimeSinceStartup is unscaled.
    public static class Time
    {
        internal static double s_time, s_fixedTime;
        internal static float s_deltaTime, s_realtime;
        internal static int s_frame;
        internal static bool s_inFixedUpdate;

        public static float deltaTime { get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return s_realtime; } }
        public static int renderedFrameCount { get { return s_frame; } }
    }

    public static class Application
    {
        static string s_levelToLoad;
        static AsyncOperation s_loading;

        /// <summary>
        /// Gives the folder of the running assemblies without a trailing separator, while Unity's
        /// dataPath is the player's own data folder.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
        /// <summary>
        /// These are fixed values: the stub always reports a built Windows player, whereas Unity
        /// reports whether the editor is running and the actual platform.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        /// <summary>
        /// This value is only stored. Frames come from PlayerLoop.RunFrame, so it limits nothing,
        /// whereas Unity caps the frame rate with it.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        // The level is loaded at the end of the frame.
        public static void LoadLevel(string name) { s_levelToLoad = name; }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            s_levelToLoad = name;
            return s_loading = new AsyncOperation();
        }

        public static void Quit()
        {
            MonoBehaviour.Broadcast("OnApplicationQuit", null);
            PlayerLoop.QuitRequested = true;
        }

        internal static void LoadPending()
        {
            if (s_levelToLoad == null) return;
            string level = s_levelToLoad;
            s_levelToLoad = null;
            foreach (GameObject go in GameObject.s_all.ToArray())
                if (go.transform.m_parent is null && !go.m_keep) Object.DestroyImmediate(go);
            if (PlayerLoop.LevelBuilder != null) PlayerLoop.LevelBuilder(level);
            // Always passes 0, while Unity passes the index of the level that was loaded.
            MonoBehaviour.Broadcast("OnLevelWasLoaded", 0);
            if (s_loading != null) s_loading.isDone = true;
            s_loading = null;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    // Text assets are files under Resources/ next to the running assemblies, named by path without extension.
    // Anything else (prefabs, textures, sounds) is engine data: what PlayerLoop.Assets holds at that path, else null.
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (PlayerLoop.Assets.TryGetValue(path, out Object asset)) return asset;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(folder)) return null;
            string file = Directory.GetFiles(folder, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset { name = Path.GetFileName(full), bytes = File.ReadAllBytes(file), text = File.ReadAllText(file) };
        }
    }

    // Key, button and axis state comes from PlayerLoop.SetKey/SetButton/SetAxis; no mouse, touch or tilt.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysBefore = new HashSet<KeyCode>();
        internal static readonly HashSet<string> s_buttons = new HashSet<string>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_keysBefore.Contains(key); }
        public static bool anyKeyDown { get { return !s_keys.IsSubsetOf(s_keysBefore); } }
        public static bool GetButton(string buttonName) { return s_buttons.Contains(buttonName); }
        public static float GetAxis(string axisName) { return s_axes.TryGetValue(axisName, out float value) ? value : 0f; }
        /// <summary>
        /// Returns the same value as GetAxis because axes here are set directly and never smoothed,
        /// whereas Unity's GetAxisRaw returns the unsmoothed value, which can differ from GetAxis.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        // Key edges are relative to the previous frame.
        internal static void EndFrame()
        {
            s_keysBefore.Clear();
            s_keysBefore.UnionWith(s_keys);
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue) { return s_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return s_values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue) { return s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { s_values[key] = value; }
        public static void SetFloat(string key, float value) { s_values[key] = value; }
        public static void SetString(string key, string value) { s_values[key] = value; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }
}
