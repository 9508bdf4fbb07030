/*
 * Links the menu to two kinds of bindings: the game's own input actions, read and changed through
 * InputManager, and other mods' KeyCode or KeyboardShortcut config entries. Every game-binding
 * call first turns its GameBind into an action and a binding index through Index, and each change
 * is written to the game's bindings file at once. PressedThisFrame and HeldModifiers capture a
 * press as an Input System path and key. ToKeyCode turns that key into a legacy KeyCode for config
 * entries. The token helpers write both kinds in one "key:name" or "mouse:name" form, so they can
 * be compared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using BepInEx.Configuration;

namespace ModDeck
{
    // A game input: one of the game's actions or a movement direction.
    internal class GameBind
    {
        /// <summary>
        /// The four movement entries share InputKey.Movement, and Dir tells them apart. Other
        /// entries leave Movement false and ignore Dir.
        /// </summary>
        public InputKey Key;
        public bool Movement;
        public MovementDirection Dir;
        /// <summary>
        /// English and French labels; Label picks one through Plugin.T each time it is read, so a
        /// language change shows without rebuilding.
        /// </summary>
        public string En, Fr;
        public string Label { get { return Plugin.T(En, Fr); } }
    }

    internal static class Keys
    {
        /// <summary>
        /// Control scheme name passed to GetActiveBindingIndexForScheme to choose which binding of
        /// a non-movement action is shown and changed.
        /// </summary>
        internal const string Scheme = "Keyboard&Mouse";

        internal static readonly GameBind[] Game = new GameBind[]
        {
            new GameBind{ Key=InputKey.Movement, Movement=true, Dir=MovementDirection.Forward, En="Move forward", Fr="Avancer" },
            new GameBind{ Key=InputKey.Movement, Movement=true, Dir=MovementDirection.Back,    En="Move back",    Fr="Reculer" },
            new GameBind{ Key=InputKey.Movement, Movement=true, Dir=MovementDirection.Left,    En="Move left",    Fr="Aller à gauche" },
            new GameBind{ Key=InputKey.Movement, Movement=true, Dir=MovementDirection.Right,   En="Move right",   Fr="Aller à droite" },
            new GameBind{ Key=InputKey.Jump,               En="Jump",               Fr="Sauter" },
            new GameBind{ Key=InputKey.Sprint,             En="Sprint",             Fr="Sprinter" },
            new GameBind{ Key=InputKey.Crounch,            En="Crouch",             Fr="S'accroupir" },
            new GameBind{ Key=InputKey.Tumble,             En="Tumble",             Fr="Roulade" },
            new GameBind{ Key=InputKey.Grab,               En="Grab",               Fr="Attraper" },
            new GameBind{ Key=InputKey.GrabRotate,         En="Rotate",             Fr="Tourner l'objet" },
            new GameBind{ Key=InputKey.Push,               En="Push",               Fr="Pousser" },
            new GameBind{ Key=InputKey.Pull,               En="Pull",               Fr="Tirer" },
            new GameBind{ Key=InputKey.Interact,           En="Interact",           Fr="Interagir" },
            new GameBind{ Key=InputKey.UseObject1,         En="Inventory 1",        Fr="Inventaire 1" },
            new GameBind{ Key=InputKey.UseObject2,         En="Inventory 2",        Fr="Inventaire 2" },
            new GameBind{ Key=InputKey.UseObject3,         En="Inventory 3",        Fr="Inventaire 3" },
            new GameBind{ Key=InputKey.Map,                En="Map",                Fr="Carte" },
            new GameBind{ Key=InputKey.Chat,               En="Chat",               Fr="Chat" },
            new GameBind{ Key=InputKey.VOIP,               En="Push to talk",       Fr="Appuyer pour parler" },
            new GameBind{ Key=InputKey.VOIPMute,           En="Mute",               Fr="Couper le micro" },
            new GameBind{ Key=InputKey.ExpressionWheel,    En="Expression wheel",   Fr="Roue des expressions" },
            new GameBind{ Key=InputKey.Expression1,        En="Expression 1",       Fr="Expression 1" },
            new GameBind{ Key=InputKey.Expression2,        En="Expression 2",       Fr="Expression 2" },
            new GameBind{ Key=InputKey.Expression3,        En="Expression 3",       Fr="Expression 3" },
            new GameBind{ Key=InputKey.Expression4,        En="Expression 4",       Fr="Expression 4" },
            new GameBind{ Key=InputKey.Expression5,        En="Expression 5",       Fr="Expression 5" },
            new GameBind{ Key=InputKey.Expression6,        En="Expression 6",       Fr="Expression 6" },
        };


        /// <summary>
        /// Input System keys whose legacy KeyCode has a different name, so the name-based parse at
        /// the end of ToKeyCode would miss them; for example Key.Enter maps to KeyCode.Return.
        /// </summary>
        private static readonly Dictionary<Key, KeyCode> special = new Dictionary<Key, KeyCode>
        {
            { Key.Enter, KeyCode.Return }, { Key.Backquote, KeyCode.BackQuote },
            { Key.LeftCtrl, KeyCode.LeftControl }, { Key.RightCtrl, KeyCode.RightControl },
            { Key.LeftMeta, KeyCode.LeftWindows }, { Key.RightMeta, KeyCode.RightWindows },
            { Key.NumLock, KeyCode.Numlock }, { Key.PrintScreen, KeyCode.Print }, { Key.ContextMenu, KeyCode.Menu },
            { Key.NumpadEnter, KeyCode.KeypadEnter }, { Key.NumpadPlus, KeyCode.KeypadPlus }, { Key.NumpadMinus, KeyCode.KeypadMinus },
            { Key.NumpadMultiply, KeyCode.KeypadMultiply }, { Key.NumpadDivide, KeyCode.KeypadDivide }, { Key.NumpadPeriod, KeyCode.KeypadPeriod },
            { Key.NumpadEquals, KeyCode.KeypadEquals },
        };

        // ---------- game inputs (the game's own bindings, same ones as its control menu) ----------

        private static bool Index(GameBind b, out InputAction action, out int index)
        {
            // Shared lookup for every game-binding method. It fails when InputManager is missing,
            // the action is not in its table, or the index falls outside the action's bindings. An
            // exception from the index lookup counts as a failure.
            action = null; index = -1;
            var im = InputManager.instance;
            if (!im || im.inputActions == null || !im.inputActions.TryGetValue(b.Key, out action) || action == null) return false;
            try { index = b.Movement ? im.GetMovementBindingIndex(b.Dir) : im.GetActiveBindingIndexForScheme(action, Scheme, 0); } catch { index = -1; }
            return index >= 0 && index < action.bindings.Count;
        }

        /// <summary>
        /// True only when Index resolves an action and an in-range binding index.
        /// </summary>
        internal static bool Available(GameBind b) { return Index(b, out _, out _); }

        internal static string GamePath(GameBind b)
        {
            // effectivePath includes any override, so this is the path in use, or null when the
            // input can't be resolved.
            if (!Index(b, out var a, out var i)) return null;
            return a.bindings[i].effectivePath;
        }

        internal static string GameDisplay(GameBind b)
        {
            // Display falls back step by step: the game's own display string, then PathDisplay of
            // the effective path, then "-". The result is always upper-cased.
            if (!Index(b, out var a, out var i)) return "-";
            string s = null;
            try { s = InputManager.instance.InputDisplayGetString(a, i); } catch { }
            if (string.IsNullOrEmpty(s)) s = PathDisplay(a.bindings[i].effectivePath);
            return string.IsNullOrEmpty(s) ? "-" : s.ToUpperInvariant();
        }

        internal static bool GameIsDefault(GameBind b)
        {
            // False both when an override is set and when the input can't be resolved.
            return Index(b, out var a, out var i) && string.IsNullOrEmpty(a.bindings[i].overridePath);
        }

        internal static bool GameRebind(GameBind b, string path)
        {
            if (!Index(b, out var a, out var i)) return false;
            var im = InputManager.instance;
            // Movement directions are changed through the game's RebindMovementKey by direction.
            // Other actions get an override on the resolved binding index.
            if (b.Movement) im.RebindMovementKey(b.Dir, path);
            else a.ApplyBindingOverride(i, path);
            // Saved after every single change, so a rebind survives even if the menu is never
            // closed normally.
            Save();
            return true;
        }

        internal static void GameReset(GameBind b)
        {
            if (!Index(b, out var a, out var i)) return;
            // Removing the override restores the game's default path for that binding index. This
            // is done the same way for movement entries.
            a.RemoveBindingOverride(i);
            Save();
        }

        private static void Save()
        {
            // A failed save is only logged; the new binding stays active in memory for this
            // session.
            try { InputManager.instance.SaveCurrentKeyBindings("CurrentKeyBindings.es3"); }
            catch (Exception e) { Plugin.Log.LogWarning("Key bindings not saved: " + e.Message); }
        }

        internal static string PathDisplay(string path)
        {
            // Shows a path as the bound control's display name. If no such control is found, the
            // human-readable path without the device is used. If that throws, the text after the
            // last slash is used, so "<Keyboard>/space" becomes "space".
            if (string.IsNullOrEmpty(path)) return "";
            try
            {
                var c = InputSystem.FindControl(path);
                if (c != null && !string.IsNullOrEmpty(c.displayName)) return c.displayName;
                return InputControlPath.ToHumanReadableString(path, InputControlPath.HumanReadableStringOptions.OmitDevice);
            }
            catch { var c = path.LastIndexOf('/'); return c >= 0 ? path.Substring(c + 1) : path; }
        }
        // ---------- mod settings (the config entries of the other mods) ----------

        internal static bool IsKeySetting(ConfigEntryBase e)
        {
            // Only these two setting types are treated as rebindable hotkeys.
            return e.SettingType == typeof(KeyCode) || e.SettingType == typeof(KeyboardShortcut);
        }

        internal static string ModDisplay(ConfigEntryBase e)
        {
            // A KeyboardShortcut is shown as its modifiers, then its main key, joined by " + ".
            // For example, LeftControl with F5 gives "Left Ctrl + F5". A shortcut with no main key
            // shows "none" even if it has modifiers.
            var o = e.BoxedValue;
            if (o is KeyCode kc)
            {
                return kc == KeyCode.None ? Plugin.T("none", "aucune") : KeyName(kc);
            }
            if (o is KeyboardShortcut sh)
            {
                if (sh.MainKey == KeyCode.None) return Plugin.T("none", "aucune");
                string s = "";
                foreach (var m in sh.Modifiers) s += KeyName(m) + " + ";
                return s + KeyName(sh.MainKey);
            }
            return "?";
        }

        internal static KeyCode ModMain(ConfigEntryBase e)
        {
            // Main key of either setting type, or None for any other type.
            if (e.BoxedValue is KeyCode kc) return kc;
            if (e.BoxedValue is KeyboardShortcut sh) return sh.MainKey;
            return KeyCode.None;
        }

        internal static void ModSet(ConfigEntryBase e, KeyCode main, List<KeyCode> mods)
        {
            // A plain KeyCode entry keeps only the main key and drops the modifiers. A None main
            // key clears a shortcut to KeyboardShortcut.Empty. Otherwise mods must not be null.
            if (e.SettingType == typeof(KeyCode)) { e.BoxedValue = main; return; }
            e.BoxedValue = main == KeyCode.None ? KeyboardShortcut.Empty : new KeyboardShortcut(main, mods.ToArray());
        }

        internal static string KeyName(KeyCode k)
        {
            // Prefix checks run before the switch: Alpha5 gives "5", and Keypad7 gives "Num 7" or
            // "Pavé 7". Any key not handled falls through to its enum name.
            string n = k.ToString();
            if (n.StartsWith("Alpha")) return n.Substring(5);
            if (n.StartsWith("Keypad")) return Plugin.T("Num ", "Pavé ") + n.Substring(6);
            switch (k)
            {
                case KeyCode.LeftControl: return Plugin.T("Left Ctrl", "Ctrl gauche");
                case KeyCode.RightControl: return Plugin.T("Right Ctrl", "Ctrl droit");
                case KeyCode.LeftShift: return Plugin.T("Left Shift", "Maj gauche");
                case KeyCode.RightShift: return Plugin.T("Right Shift", "Maj droite");
                case KeyCode.LeftAlt: return Plugin.T("Left Alt", "Alt gauche");
                case KeyCode.RightAlt: return "Alt Gr";
                case KeyCode.Space: return Plugin.T("Space", "Espace");
                case KeyCode.Return: return Plugin.T("Enter", "Entrée");
                case KeyCode.Mouse0: return Plugin.T("Left click", "Clic gauche");
                case KeyCode.Mouse1: return Plugin.T("Right click", "Clic droit");
                case KeyCode.Mouse2: return Plugin.T("Middle click", "Clic molette");
                case KeyCode.Mouse3: return Plugin.T("Mouse 4", "Souris 4");
                case KeyCode.Mouse4: return Plugin.T("Mouse 5", "Souris 5");
                case KeyCode.UpArrow: return Plugin.T("Up", "Haut");
                case KeyCode.DownArrow: return Plugin.T("Down", "Bas");
                case KeyCode.LeftArrow: return Plugin.T("Left", "Gauche");
                case KeyCode.RightArrow: return Plugin.T("Right", "Droite");
                case KeyCode.BackQuote: return "²";
            }
            return n;
        }

        // ---------- same syntax as the game: key:shift, mouse:rightbutton ----------

        internal static string TokenOfPath(string path)
        {
            // Gives the game's token form for a keyboard or mouse path, lower-cased. Paths from
            // any other device give null.
            if (string.IsNullOrEmpty(path)) return null;
            string p = path.ToLowerInvariant();
            if (p.StartsWith("<mouse>/")) return "mouse:" + p.Substring(8);
            if (!p.StartsWith("<keyboard>/")) return null;
            try
            {
                // A letter key uses its display name, which follows the active keyboard layout, so
                // the token names the letter printed on the key rather than its position. Lookup
                // errors fall through to the plain path name.
                if (InputSystem.FindControl(path) is KeyControl kc && kc.displayName != null
                    && kc.displayName.Length == 1 && char.IsLetter(kc.displayName[0]))
                    return "key:" + char.ToLowerInvariant(kc.displayName[0]);
            }
            catch { }
            string n = p.Substring(11);
            // "<Keyboard>/digit1" becomes "key:1", matching TokenOfKeyCode's output for Alpha1.
            if (n.StartsWith("digit")) n = n.Substring(5);
            return "key:" + n;
        }

        internal static string TokenOfKeyCode(KeyCode k)
        {
            // Mouse buttons and the keys whose KeyCode names differ from Input System names are
            // mapped by hand. The rest use the lower-cased enum name: Alpha3 gives "key:3",
            // Keypad4 gives "key:numpad4" and F1 gives "key:f1".
            if (k == KeyCode.None) return null;
            switch (k)
            {
                case KeyCode.Mouse0: return "mouse:leftbutton";
                case KeyCode.Mouse1: return "mouse:rightbutton";
                case KeyCode.Mouse2: return "mouse:middlebutton";
                case KeyCode.Mouse3: return "mouse:backbutton";
                case KeyCode.Mouse4: return "mouse:forwardbutton";
                case KeyCode.LeftControl: return "key:leftctrl";
                case KeyCode.RightControl: return "key:rightctrl";
                case KeyCode.Return: return "key:enter";
                case KeyCode.BackQuote: return "key:backquote";
                case KeyCode.LeftWindows: return "key:leftmeta";
                case KeyCode.RightWindows: return "key:rightmeta";
                case KeyCode.Print: return "key:printscreen";
                case KeyCode.Menu: return "key:contextmenu";
                default:
                    string n = k.ToString().ToLowerInvariant();
                    if (n.StartsWith("alpha")) n = n.Substring(5);
                    else if (n.StartsWith("keypad")) n = "numpad" + n.Substring(6);
                    return "key:" + n;
            }
        }

        internal static bool IsModifier(Key k)
        {
            // Shift, Ctrl and Alt on either side; the Meta keys are not counted.
            return k == Key.LeftShift || k == Key.RightShift || k == Key.LeftCtrl || k == Key.RightCtrl || k == Key.LeftAlt || k == Key.RightAlt;
        }

        internal static KeyCode ToKeyCode(KeyControl kc)
        {
            // Turns a pressed Input System key into a legacy KeyCode. The steps are tried in
            // order: letter by display name, digit row, numpad, the special table, then a parse of
            // the enum name. Anything left gives None.
            Key k = kc.keyCode;
            // For letters, the display name is parsed instead of the key's position, so the
            // KeyCode matches the layout's letter.
            if (k >= Key.A && k <= Key.Z && kc.displayName != null && kc.displayName.Length == 1 && char.IsLetter(kc.displayName[0]))
            {
                if (Enum.TryParse(kc.displayName.ToUpperInvariant(), out KeyCode r)) return r;
            }
            // Digit1 to Digit9 are consecutive with Digit0 after them, so Digit0 is handled
            // separately. The rest are offsets from Alpha1; for example Digit3 gives Alpha1 + 2 =
            // Alpha3.
            if (k >= Key.Digit1 && k <= Key.Digit0) return k == Key.Digit0 ? KeyCode.Alpha0 : (KeyCode)((int)KeyCode.Alpha1 + (k - Key.Digit1));
            if (k >= Key.Numpad0 && k <= Key.Numpad9) return (KeyCode)((int)KeyCode.Keypad0 + (k - Key.Numpad0));
            if (special.TryGetValue(k, out KeyCode s)) return s;
            return Enum.TryParse(k.ToString(), out KeyCode e) ? e : KeyCode.None;
        }

        internal static bool PressedThisFrame(bool allowLeftClick, out string path, out KeyCode code, out Key key)
        {
            // The keyboard is checked before the mouse. The first key in allKeys order pressed
            // this frame wins. For mouse results, key stays Key.None.
            path = null; code = KeyCode.None; key = Key.None;
            var kb = Keyboard.current;
            if (kb != null)
            {
                foreach (var kc in kb.allKeys)
                {
                    if (kc != null && kc.wasPressedThisFrame)
                    {
                        key = kc.keyCode; path = "<Keyboard>/" + kc.name; code = ToKeyCode(kc);
                        return true;
                    }
                }
            }
            var m = Mouse.current;
            if (m != null)
            {
                // The left click is only taken when allowed, because that same click also presses
                // buttons in the menu.
                if (allowLeftClick && m.leftButton.wasPressedThisFrame) { path = "<Mouse>/leftButton"; code = KeyCode.Mouse0; return true; }
                if (m.rightButton.wasPressedThisFrame) { path = "<Mouse>/rightButton"; code = KeyCode.Mouse1; return true; }
                if (m.middleButton.wasPressedThisFrame) { path = "<Mouse>/middleButton"; code = KeyCode.Mouse2; return true; }
                if (m.backButton.wasPressedThisFrame) { path = "<Mouse>/backButton"; code = KeyCode.Mouse3; return true; }
                if (m.forwardButton.wasPressedThisFrame) { path = "<Mouse>/forwardButton"; code = KeyCode.Mouse4; return true; }
            }
            return false;
        }

        /// <summary>
        /// Returns at most one entry per modifier group, in the order Ctrl, Shift, Alt. The
        /// right-side key is chosen when it is held. The group of except, usually the key just
        /// pressed, is left out so a modifier isn't listed as its own modifier.
        /// </summary>
        internal static List<KeyCode> HeldModifiers(Key except)
        {
            var l = new List<KeyCode>();
            var kb = Keyboard.current;
            if (kb == null) return l;
            if (except != Key.LeftCtrl && except != Key.RightCtrl && kb.ctrlKey.isPressed) l.Add(kb.rightCtrlKey.isPressed ? KeyCode.RightControl : KeyCode.LeftControl);
            if (except != Key.LeftShift && except != Key.RightShift && kb.shiftKey.isPressed) l.Add(kb.rightShiftKey.isPressed ? KeyCode.RightShift : KeyCode.LeftShift);
            if (except != Key.LeftAlt && except != Key.RightAlt && kb.altKey.isPressed) l.Add(kb.rightAltKey.isPressed ? KeyCode.RightAlt : KeyCode.LeftAlt);
            return l;
        }
    }
}
