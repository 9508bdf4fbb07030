/*
 * Stand-in for the Unity engine's value types and small static services: vectors, rectangles,
 * colours, Mathf, the frame clock, the system language, the cursor, key codes and the legacy
 * Input queries, which answer from the same devices as the Input System.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float v) => Math.Abs(v);
        public static float Sign(float v) => v >= 0f ? 1f : -1f;
    }

    // Game time: the frame loop advances it by one sixtieth of a second a frame.
    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum SystemLanguage { French = 14, Unknown = 43 }

    public static class Application
    {
        /// <summary>
        /// Only French is recognised; every other UI culture, English included, gives Unknown,
        /// whereas Unity reports many languages.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.Unknown;
    }

    public static class Cursor
    {
        /// <summary>
        /// Only a flag here; setting it in Unity also shows or hides the system pointer.
        /// </summary>
        public static bool visible { get; set; } = true;
    }

    public class Material : Object { }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        LeftWindows = 311, RightWindows = 312, Print = 316, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4,
    }

    // The legacy queries read the Input System's devices: each KeyCode is matched to the key or
    // mouse button of the same name, once the two naming schemes are brought together.
    public static class Input
    {
        static Dictionary<KeyCode, ButtonControl> controls;

        static string Common(string n)
        {
            n = n.ToLowerInvariant().Replace("alpha", "digit").Replace("keypad", "numpad").Replace("control", "ctrl").Replace("windows", "meta");
            return n switch { "return" => "enter", "print" => "printscreen", "menu" => "contextmenu", _ => n };
        }

        static ButtonControl Control(KeyCode k)
        {
            if (controls == null)
            {
                controls = new Dictionary<KeyCode, ButtonControl>();
                var byName = Keyboard.current.allKeys.ToDictionary(c => Common(c.keyCode.ToString()));
                foreach (KeyCode c in Enum.GetValues(typeof(KeyCode)))
                    if (byName.TryGetValue(Common(c.ToString()), out var kc)) controls[c] = kc;
                var m = Mouse.current;
                controls[KeyCode.Mouse0] = m.leftButton; controls[KeyCode.Mouse1] = m.rightButton; controls[KeyCode.Mouse2] = m.middleButton;
                controls[KeyCode.Mouse3] = m.backButton; controls[KeyCode.Mouse4] = m.forwardButton;
            }
            return controls.TryGetValue(k, out var b) ? b : null;
        }

        public static bool GetKeyDown(KeyCode k) => Control(k)?.wasPressedThisFrame ?? false;
        public static bool GetKey(KeyCode k) => Control(k)?.isPressed ?? false;
    }
}
