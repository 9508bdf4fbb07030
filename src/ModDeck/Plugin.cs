/*
 * Loads the mod: binds its settings, applies every Harmony patch in the assembly and creates a
 * persistent host object whose Opener watches the open hotkey. After each main or pause menu page
 * starts, Inject clones one of its buttons into a MODS button that calls Deck.Toggle, when that
 * page's setting is on. While Deck.Blocking is true, the game's three InputManager key queries are
 * skipped and report false. T picks English or French text from the Language setting or the system
 * language.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ModDeck
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "Norletia.ModDeck";
        public const string NAME = "ModDeck";
        public const string VERSION = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<KeyboardShortcut> CfgOpenKey;
        internal static ConfigEntry<bool> CfgEscButton;
        internal static ConfigEntry<bool> CfgMainButton;
        internal static ConfigEntry<float> CfgScale;
        internal static ConfigEntry<string> CfgLanguage;

        void Awake()
        {
            Log = Logger;
            CfgOpenKey = Config.Bind("General", "OpenKey", new KeyboardShortcut(KeyCode.F10), "Opens ModDeck from anywhere (menus included).");
            CfgEscButton = Config.Bind("General", "ButtonInPauseMenu", true, "Adds a MODS button to the pause (Esc) menu.");
            CfgMainButton = Config.Bind("General", "ButtonInMainMenu", true, "Adds a MODS button to the main menu.");
            // Scale setting limited to 0.7 through 1.3 by the config range.
            CfgScale = Config.Bind("General", "MenuScale", 1f, new ConfigDescription("Size of the menu.", new AcceptableValueRange<float>(0.7f, 1.3f)));
            CfgLanguage = Config.Bind("General", "Language", "auto", new ConfigDescription("auto, en or fr. auto follows your system language.", new AcceptableValueList<string>("auto", "en", "fr")));
            // Applies every HarmonyPatch class in this assembly, including the menu-button and
            // input-blocking patches below.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
            var host = new GameObject("ModDeck Host");
            // The host is hidden, not saved with scenes, and survives scene loads, so Opener keeps
            // running in every scene.
            host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(host);
            host.AddComponent<Opener>();
            Log.LogInfo(NAME + " " + VERSION + " loaded");
        }

        internal static bool French
        {
            get
            {
                // A null value counts as "auto". Values are trimmed and lower-cased, so " FR "
                // selects French. Any value not starting with "en" follows the system language.
                var l = (CfgLanguage.Value ?? "auto").Trim().ToLowerInvariant();
                return l.StartsWith("fr") || (!l.StartsWith("en") && Application.systemLanguage == SystemLanguage.French);
            }
        }

        internal static string T(string en, string fr) { return French ? fr : en; }
    }

    internal class Opener : MonoBehaviour
    {
        void Update()
        {
            // Returns early while a Deck instance exists, so this component only ever calls Toggle
            // when none exists.
            if (Deck.Instance) return;
            if (Plugin.CfgOpenKey.Value.MainKey == KeyCode.None) return;
            // The hotkey is ignored while chat is active, so typing in chat does not trigger it.
            if (ChatManager.instance && ChatManager.instance.chatActive) return;
            bool down;
            // A failing IsDown check counts as not pressed.
            try { down = Plugin.CfgOpenKey.Value.IsDown(); } catch { down = false; }
            if (down) Deck.Toggle();
        }
    }

    internal static class Inject
    {
        // Clones one of the page's own buttons and places it one step below
        // the lowest button of the same list.
        internal static void AddButton(Component page)
        {
            try
            {
                // Returns at once if the page already has the MODS button, so repeated Start calls
                // do not add copies.
                if (!page || page.transform.Find("ModDeck Button")) return;
                var buttons = page.GetComponentsInChildren<MenuButton>(true);
                MenuButton template = null;
                // The template button is chosen in this order: the button whose click calls
                // ButtonEventSettings, then ButtonEventQuit, then any button with text.
                foreach (var b in buttons) if (Calls(b, "ButtonEventSettings")) { template = b; break; }
                if (template == null) foreach (var b in buttons) if (Calls(b, "ButtonEventQuit")) { template = b; break; }
                if (template == null) foreach (var b in buttons) if (b.buttonText) { template = b; break; }
                if (!template) return;
                var parent = template.transform.parent;
                var go = Object.Instantiate(template.gameObject, parent);
                go.name = "ModDeck Button";
                foreach (var c in go.GetComponentsInChildren<Component>(true))
                    if (c && (c.GetType().Name.Contains("Localiz") || c is MenuButtonPopUp)) Object.Destroy(c);
                var bt = go.GetComponent<MenuButton>();
                var label = Plugin.T("MODS", "MODS");
                bt.menuButtonPopUp = null;
                bt.buttonTextString = label;
                bt.originalText = label;
                if (bt.buttonText) bt.buttonText.text = label;
                // A fresh click event drops the listeners copied from the template, so the clone
                // only calls Deck.Toggle.
                if (bt.button) { bt.button.onClick = new UnityEngine.UI.Button.ButtonClickedEvent(); bt.button.onClick.AddListener(Deck.Toggle); }
                var rt = (RectTransform)go.transform;
                // Y positions of the other buttons with the same parent, highest first.
                var ys = parent.GetComponentsInChildren<MenuButton>(true).Where(b => b && b.gameObject != go && b.transform.parent == parent).Select(b => ((RectTransform)b.transform).anchoredPosition.y).OrderByDescending(v => v).ToList();
                float step = 34f;
                if (ys.Count >= 2)
                {
                    // The step is the median of the gaps between neighbouring buttons that are
                    // larger than 5, and 34 is used otherwise. For example, ys 100, 66, 32 give
                    // gaps 34 and 34, so the clone goes at 32 - 34 = -2.
                    var gaps = ys.Zip(ys.Skip(1), (a, b) => a - b).Where(g => g > 5f).OrderBy(g => g).ToList();
                    if (gaps.Count > 0) step = gaps[gaps.Count / 2];
                }
                rt.anchoredPosition = new Vector2(((RectTransform)template.transform).anchoredPosition.x, (ys.Count > 0 ? ys.Min() : ((RectTransform)template.transform).anchoredPosition.y) - step);
                go.SetActive(true);
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("MODS button not added: " + e.Message); }
        }
        static bool Calls(MenuButton b, string method)
        {
            if (!b || !b.button) return false;
            var evt = b.button.onClick;
            // Checks only listeners set in the inspector; listeners added from code at runtime are
            // not counted.
            for (int i = 0; i < evt.GetPersistentEventCount(); i++) if (evt.GetPersistentMethodName(i) == method) return true;
            return false;
        }
    }
    [HarmonyPatch(typeof(MenuPageEsc), "Start")]
    internal static class EscButton { static void Postfix(MenuPageEsc __instance) { if (Plugin.CfgEscButton.Value) Inject.AddButton(__instance); } }

    [HarmonyPatch(typeof(MenuPageMain), "Start")]
    internal static class MainButton { static void Postfix(MenuPageMain __instance) { if (Plugin.CfgMainButton.Value) Inject.AddButton(__instance); } }

    /// <summary>
    /// Skipping the original and returning false makes every key-down query read as not pressed
    /// while Deck.Blocking is true; KeyHold and KeyUp below are blocked the same way.
    /// </summary>
    [HarmonyPatch(typeof(InputManager), "KeyDown")]
    internal static class BlockKeyDown { static bool Prefix(ref bool __result) { if (!Deck.Blocking) return true; __result = false; return false; } }

    [HarmonyPatch(typeof(InputManager), "KeyHold")]
    internal static class BlockKeyHold { static bool Prefix(ref bool __result) { if (!Deck.Blocking) return true; __result = false; return false; } }

    [HarmonyPatch(typeof(InputManager), "KeyUp")]
    internal static class BlockKeyUp { static bool Prefix(ref bool __result) { if (!Deck.Blocking) return true; __result = false; return false; } }
}
