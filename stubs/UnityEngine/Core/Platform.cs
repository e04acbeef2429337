// Stand-in for the Unity engine's Time, Input, Application, Screen, Cursor, SystemInfo, Debug, Random and Android bridge.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStub;

namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_Delta, s_FixedTime;
        static bool s_InFixed;

        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; }
        /// <summary>
        /// Gives the unscaled time, which Advance moves once per frame, so it stays the same within
        /// a frame. In Unity it reads the real clock and changes during a frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeScale { get; set; }
        public static int frameCount { get; private set; }

        static Time() { Reset(); }

        internal static void Reset()
        {
            s_Time = s_Delta = s_FixedTime = 0f;
            s_InFixed = false;
            unscaledDeltaTime = unscaledTime = smoothDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }

        internal static void Advance(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            unscaledTime += frameTime;
            s_Delta = frameTime * timeScale;
            s_Time += s_Delta;
            smoothDeltaTime = frameCount == 1 ? s_Delta : smoothDeltaTime + (s_Delta - smoothDeltaTime) * 0.2f;
        }

        internal static void BeginFixed() { s_FixedTime += fixedDeltaTime; s_InFixed = true; }
        internal static void EndFixed() { s_InFixed = false; }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return InputState.s_Keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return InputState.s_Buttons.Contains(button); }
        public static Vector3 mousePosition { get { return InputState.MousePosition; } }
        public static string[] GetJoystickNames() { return InputState.JoystickNames.ToArray(); }
        /// <summary>
        /// Always 0 here, and touches is always empty, unlike Unity, which reports the touches of
        /// the current frame on touch devices.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080 in this stub, while Unity returns the current screen or window size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Here this is a random GUID kept in device-id.txt under Engine.DataPath. It is created on
        /// the first read and changes if that file is deleted, while Unity derives it from the
        /// device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var file = Path.Combine(Engine.DataPath, "device-id.txt");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Engine.DataPath);
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
        public static string deviceModel { get { return "Headless"; } }
        public static string graphicsDeviceName { get { return "Null"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int graphicsMemorySize { get { return 0; } }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static string dataPath { get { return Engine.DataPath; } }
        public static string unityVersion { get { return "5.6.0f3"; } }

        public static void Quit()
        {
            foreach (var b in World.LiveBehaviours()) World.Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        public static int loadedLevel { get { return World.Active.buildIndex; } }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine("[" + (type == LogType.Log ? "Log" : type.ToString()) + "] " + condition);
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return Engine.DebugBuild; } }

        /// <summary>
        /// Log and LogWarning pass an empty stack trace to logMessageReceived, unlike Unity, which
        /// passes the caller's stack trace.
        /// </summary>
        public static void Log(object message) { Application.Log(Str(message), "", LogType.Log); }
        public static void LogWarning(object message) { Application.Log(Str(message), "", LogType.Warning); }
        public static void LogError(object message) { Application.Log(Str(message), Environment.StackTrace, LogType.Error); }
        public static void LogException(Exception exception) { Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception); }

        /// <summary>
        /// DrawLine and DrawRay are empty in this stub, while Unity draws the line in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Random
    {
        static uint s0, s1, s2, s3;
        static int s_Seed;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        public static int seed { get { return s_Seed; } }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return min + (int)(Next() % (uint)(max - min));
            return min - (int)(Next() % (uint)(min - max));
        }
    }

    public class AndroidJavaObject
    {
        readonly string m_Name;
        public AndroidJavaObject(string className, params object[] args) { m_Name = className; }

        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_Name + "." + fieldName) : default(T);
        }
        public T Call<T>(string methodName, params object[] args) { Call(methodName, args); return default(T); }
        /// <summary>
        /// Only logs the call and runs no Java, and Call&lt;T&gt; always gives default(T). Unity
        /// calls into Java on Android.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Debug.Log("[Android] " + m_Name + "." + methodName + "(" + string.Join(", ", args) + ") (no Android bridge)");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityStub
{
    using UnityEngine;

    public static class InputState
    {
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> s_Buttons = new HashSet<int>();
        static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>();
        static readonly HashSet<int> s_NextButtons = new HashSet<int>();
        static readonly List<GameObject> s_Clicks = new List<GameObject>();

        public static Vector3 MousePosition;
        // The connected gamepads: devices, so they stay across Engine.Start.
        public static string[] JoystickNames = new string[0];

        public static void KeyDown(KeyCode key) { s_NextKeys.Add(key); }
        public static void MouseDown(int button) { s_NextButtons.Add(button); }
        public static void Click(GameObject go) { s_Clicks.Add(go); }

        internal static void BeginFrame()
        {
            s_Keys.Clear(); s_Keys.UnionWith(s_NextKeys); s_NextKeys.Clear();
            s_Buttons.Clear(); s_Buttons.UnionWith(s_NextButtons); s_NextButtons.Clear();
        }

        internal static void SendClicks()
        {
            var clicks = s_Clicks.ToArray();
            s_Clicks.Clear();
            foreach (var go in clicks)
                if (go != null && go.activeInHierarchy) World.SendToObject(go, "OnMouseDown", null, false);
        }

        internal static void Reset()
        {
            s_Keys.Clear(); s_Buttons.Clear(); s_NextKeys.Clear(); s_NextButtons.Clear(); s_Clicks.Clear();
            MousePosition = Vector3.zero;
        }
    }
}
