/*
 * Stand-in for the Unity Input System: one keyboard and one mouse whose state the host sets
 * between frames, control lookup by path, and input actions with binding overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5,
    }

    public class InputControl
    {
        public string name { get; internal set; }
        public string displayName { get; internal set; }
    }

    public class Keyboard
    {
        /// <summary>
        /// Always set in this stub; in Unity, Keyboard.current is null while no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly KeyControl[] keys;

        Keyboard()
        {
            keys = Enum.GetValues(typeof(Key)).Cast<Key>().Where(k => k != Key.None).Select(k => new KeyControl(k)).ToArray();
            ctrlKey = new EitherControl(this[Key.LeftCtrl], this[Key.RightCtrl]);
            shiftKey = new EitherControl(this[Key.LeftShift], this[Key.RightShift]);
            altKey = new EitherControl(this[Key.LeftAlt], this[Key.RightAlt]);
        }

        public IReadOnlyList<KeyControl> allKeys => keys;
        public KeyControl this[Key k] => keys[(int)k - 1];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public ButtonControl ctrlKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl altKey { get; }
        public event Action<char> onTextInput;

        // Host part: text typed this frame, delivered character by character.
        public void Type(string text) { foreach (var c in text) onTextInput?.Invoke(c); }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl("leftButton", "Left Button");
        public ButtonControl rightButton { get; } = new ButtonControl("rightButton", "Right Button");
        public ButtonControl middleButton { get; } = new ButtonControl("middleButton", "Middle Button");
        public ButtonControl backButton { get; } = new ButtonControl("backButton", "Back");
        public ButtonControl forwardButton { get; } = new ButtonControl("forwardButton", "Forward");
        internal IEnumerable<ButtonControl> buttons => new[] { leftButton, rightButton, middleButton, backButton, forwardButton };
    }

    public static class InputSystem
    {
        // "<Keyboard>/name" or "<Mouse>/name", case-insensitive; null for anything else.
        public static InputControl FindControl(string path)
        {
            var parts = path.Split('/');
            if (parts.Length != 2) return null;
            // Only keyboard keys and the five mouse buttons are searched, so paths to position,
            // scroll or other devices give null here, unlike Unity.
            IEnumerable<InputControl> all = parts[0].Equals("<Keyboard>", StringComparison.OrdinalIgnoreCase) ? Keyboard.current.allKeys
                : parts[0].Equals("<Mouse>", StringComparison.OrdinalIgnoreCase) ? Mouse.current.buttons : Enumerable.Empty<InputControl>();
            return all.FirstOrDefault(c => c.name.Equals(parts[1], StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions { OmitDevice = 1 }

        // Only the control part is shown: the device is always left out here.
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options) =>
            InputSystem.FindControl(path)?.displayName ?? path.Substring(path.LastIndexOf('/') + 1);
    }

    public class InputBinding
    {
        public string path;
        public string overridePath;
        public string groups;
        /// <summary>
        /// An empty overridePath falls back to path here; in Unity an empty override is used as is
        /// and leaves the binding unbound.
        /// </summary>
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public class InputAction
    {
        /// <summary>
        /// InputBinding is a class held in a List here, so bindings can be added and edited in
        /// place; Unity exposes them as structs through a read-only array.
        /// </summary>
        public List<InputBinding> bindings { get; } = new List<InputBinding>();
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) => action.bindings[bindingIndex].overridePath = path;
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.bindings[bindingIndex].overridePath = null;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // A button's state as the host set it, with the frame of its last press and release.
    public class ButtonControl : InputControl
    {
        bool down;
        int pressedFrame = -1, releasedFrame = -1;
        internal ButtonControl() { }
        internal ButtonControl(string name, string displayName) { this.name = name; this.displayName = displayName; }

        public virtual bool isPressed => down;
        public virtual bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public virtual bool wasReleasedThisFrame => releasedFrame == Time.frameCount;

        // Host part: a press or release takes effect in the next frame.
        public void Set(bool pressed)
        {
            if (pressed == down) return;
            down = pressed;
            if (pressed) pressedFrame = Time.frameCount + 1; else releasedFrame = Time.frameCount + 1;
        }
    }

    // Ctrl, Shift and Alt read either side.
    sealed class EitherControl : ButtonControl
    {
        readonly ButtonControl a, b;
        internal EitherControl(ButtonControl a, ButtonControl b) { this.a = a; this.b = b; }
        public override bool isPressed => a.isPressed || b.isPressed;
        public override bool wasPressedThisFrame => a.wasPressedThisFrame || b.wasPressedThisFrame;
        public override bool wasReleasedThisFrame => a.wasReleasedThisFrame || b.wasReleasedThisFrame;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }

        // Control names are the key names in camel case; a letter shows as its letter and a digit
        // as its digit.
        internal KeyControl(Key k)
        {
            keyCode = k;
            var n = k.ToString();
            // Digit keys are named digit1 and so on here, while Unity names them 1 to 0, so a path
            // such as <Keyboard>/1 finds nothing in this stub.
            name = char.ToLowerInvariant(n[0]) + n.Substring(1);
            displayName = n.Length == 1 ? n : n.StartsWith("Digit") ? n.Substring(5) : n;
        }
    }

    public class Vector2Control : InputControl
    {
        Vector2 value;
        public Vector2 ReadValue() => value;
        // Host part.
        public void Set(Vector2 v) => value = v;
    }
}
