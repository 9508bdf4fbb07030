/*
 * Stand-in for the game as BepInEx starts it: loads the plugin DLLs named on the command line,
 * starts on the main menu and runs frames at 60 per second of game time, taking the player's
 * input one command a line from standard input (see README.md). Its files go where the real
 * ones do, under the working folder.
 */
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        var manager = new GameObject("Input Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<InputManager>();
        Chainloader.Load(args);
        Engine.LoadScene(Scenes.MainMenu);
        Engine.Frame();
        string line;
        // Frames run only when a command calls for them, unlike the real game's continuous loop:
        // wheel and most other commands run one, key, click and button run two, and wait runs one
        // for each sixtieth of a second asked for, at least one.
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    static void Tap(ButtonControl b)
    {
        b.Set(true);
        Engine.Frame();
        b.Set(false);
        Engine.Frame();
    }

    static bool Run(string line)
    {
        var w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        string arg = w.Length > 1 ? w[1] : "";
        var kb = Keyboard.current;
        var mouse = Mouse.current;
        float[] n = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        bool key = Enum.TryParse(arg, true, out Key k) && k != Key.None;
        switch (w[0])
        {
            case "quit": return false;
            case "key" when key: Tap(kb[k]); return true;
            case "hold" when key: kb[k].Set(true); break;
            case "release" when key: kb[k].Set(false); break;
            case "type": kb.Type(arg); break;
            case "move" when n.Length == 2: mouse.position.Set(new Vector2(n[0], n[1])); break;
            case "click" when n.Length == 2: mouse.position.Set(new Vector2(n[0], n[1])); Tap(mouse.leftButton); return true;
            case "down": mouse.leftButton.Set(true); break;
            case "up": mouse.leftButton.Set(false); break;
            case "button":
                var b = arg switch { "right" => mouse.rightButton, "middle" => mouse.middleButton, "back" => mouse.backButton, "forward" => mouse.forwardButton, _ => null };
                if (b == null) goto default;
                Tap(b);
                return true;
            case "wheel" when n.Length == 1:
                mouse.scroll.Set(new Vector2(0f, n[0] * 120f));
                Engine.Frame();
                mouse.scroll.Set(Vector2.zero);
                return true;
            case "wait" when n.Length == 1:
                for (int i = Math.Max(1, (int)Math.Round(n[0] * 60f)); i > 0; i--) Engine.Frame();
                return true;
            case "chat" when arg == "on" || arg == "off":
                if (ChatManager.instance) ChatManager.instance.chatActive = arg == "on";
                else Console.WriteLine("no chat here");
                break;
            case "level": Engine.LoadScene(Scenes.Level); break;
            case "pause": Scenes.Pause(); break;
            case "menu": Engine.LoadScene(Scenes.MainMenu); break;
            case "screen":
                foreach (var (text, at) in Engine.Labels())
                    Console.WriteLine($"label {at.x:0} {at.y:0} {text.Replace('\n', ' ')}");
                break;
            default: Console.WriteLine("unknown command: " + line.Trim()); break;
        }
        Engine.Frame();
        return true;
    }
}

// The game's scenes, as its editor would have laid them out.
public static class Scenes
{
    static readonly TMP_FontAsset font = new TMP_FontAsset { name = "Game SDF" };

    static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    static TextMeshProUGUI Label(Transform parent, string text, Vector2 pos, Vector2 size)
    {
        var t = Rect("Text", parent, pos, size).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = font;
        t.text = text;
        t.raycastTarget = false;
        return t;
    }

    static Transform CanvasRoot(string name, int order)
    {
        var go = new GameObject(name);
        var c = go.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = order;
        return go.transform;
    }

    // A page of buttons one below the other, each with its listener on the page set as in the editor.
    static void Page<T>(string canvas, int order, float spacing, params (string label, string listener)[] buttons) where T : MonoBehaviour
    {
        var page = Rect(typeof(T).Name, CanvasRoot(canvas, order), Vector2.zero, new Vector2(420f, 500f)).gameObject.AddComponent<T>();
        for (int i = 0; i < buttons.Length; i++)
        {
            var rt = Rect("Button " + buttons[i].label, page.transform, new Vector2(0f, 120f - i * spacing), new Vector2(300f, 34f));
            rt.gameObject.AddComponent<Image>();
            var mb = rt.gameObject.AddComponent<MenuButton>();
            mb.button = rt.gameObject.AddComponent<Button>();
            mb.button.onClick.AddPersistentListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), page, buttons[i].listener));
            mb.buttonText = Label(rt, buttons[i].label, Vector2.zero, new Vector2(300f, 34f));
            mb.buttonTextString = mb.originalText = buttons[i].label;
            if (buttons[i].listener == "ButtonEventQuit") mb.menuButtonPopUp = rt.gameObject.AddComponent<MenuButtonPopUp>();
        }
    }

    public static void MainMenu() => Page<MenuPageMain>("Menu Canvas", 0, 44f,
        ("Host Game", "ButtonEventHostGame"), ("Join Game", "ButtonEventJoinGame"), ("Settings", "ButtonEventSettings"), ("Quit", "ButtonEventQuit"));

    public static void Pause() => Page<MenuPageEsc>("Pause Canvas", 10, 50f,
        ("Continue", "ButtonEventContinue"), ("Settings", "ButtonEventSettings"), ("Main Menu", "ButtonEventMainMenu"), ("Quit", "ButtonEventQuit"));

    public static void Level()
    {
        var world = new GameObject("Level");
        world.AddComponent<ChatManager>();
        world.AddComponent<CursorManager>();
        world.AddComponent<PlayerAvatar>();
        var hud = CanvasRoot("HUD Canvas", 0);
        var energy = Rect("Energy", hud, new Vector2(-800f, -480f), new Vector2(200f, 40f)).gameObject.AddComponent<EnergyUI>();
        energy.Text = Label(energy.transform, "ENERGY 100", Vector2.zero, new Vector2(200f, 40f));
        var health = Rect("Health", hud, new Vector2(-800f, -430f), new Vector2(200f, 40f)).gameObject.AddComponent<HealthUI>();
        health.Text = Label(health.transform, "HEALTH 100", Vector2.zero, new Vector2(200f, 40f));
    }
}
