/*
 * Stand-in for the game's own classes that the plugin uses: its input manager and key bindings,
 * chat, cursor, player and HUD, and the menu pages with their buttons. Each does its part of the
 * game for real in this small form; Scenes puts them together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public enum InputKey
{
    Movement, Jump, Sprint, Crounch, Tumble, Grab, GrabRotate, Push, Pull, Interact, UseObject1, UseObject2, UseObject3,
    Map, Chat, VOIP, VOIPMute, ExpressionWheel, Expression1, Expression2, Expression3, Expression4, Expression5, Expression6,
}

public enum MovementDirection { Forward, Back, Left, Right }

// One action per key, each with its Keyboard&Mouse binding; Movement is one composite whose four
// parts are the directions. The overrides are saved to a file and applied again at start.
public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public Dictionary<InputKey, InputAction> inputActions = new Dictionary<InputKey, InputAction>();
    const string Scheme = "Keyboard&Mouse";

    static readonly string[] defaults =
    {
        "", "<Keyboard>/space", "<Keyboard>/leftShift", "<Keyboard>/leftCtrl", "<Keyboard>/q", "<Mouse>/leftButton", "<Mouse>/rightButton",
        "<Mouse>/forwardButton", "<Mouse>/backButton", "<Keyboard>/e", "<Keyboard>/digit1", "<Keyboard>/digit2", "<Keyboard>/digit3",
        "<Keyboard>/tab", "<Keyboard>/t", "<Keyboard>/v", "<Keyboard>/m", "<Mouse>/middleButton",
        "<Keyboard>/digit4", "<Keyboard>/digit5", "<Keyboard>/digit6", "<Keyboard>/digit7", "<Keyboard>/digit8", "<Keyboard>/digit9",
    };

    void Awake()
    {
        instance = this;
        foreach (InputKey k in Enum.GetValues(typeof(InputKey)))
        {
            var a = new InputAction();
            if (k == InputKey.Movement)
            {
                a.bindings.Add(new InputBinding { path = "2DVector" });
                foreach (var p in new[] { "w", "s", "a", "d" }) a.bindings.Add(new InputBinding { path = "<Keyboard>/" + p, groups = Scheme });
            }
            else a.bindings.Add(new InputBinding { path = defaults[(int)k], groups = Scheme });
            inputActions[k] = a;
        }
        LoadKeyBindings("CurrentKeyBindings.es3");
    }

    public int GetMovementBindingIndex(MovementDirection dir) => (int)dir + 1;

    // The index of the n-th binding of the action in that control scheme, or -1.
    public int GetActiveBindingIndexForScheme(InputAction action, string scheme, int n)
    {
        for (int i = 0; i < action.bindings.Count; i++)
            if ((action.bindings[i].groups ?? "").Split(';').Contains(scheme) && n-- == 0) return i;
        return -1;
    }

    public string InputDisplayGetString(InputAction action, int index) =>
        InputControlPath.ToHumanReadableString(action.bindings[index].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

    public void RebindMovementKey(MovementDirection dir, string path) =>
        inputActions[InputKey.Movement].ApplyBindingOverride(GetMovementBindingIndex(dir), path);

    // One line per override: the key, the binding index and the path.
    public void SaveCurrentKeyBindings(string fileName) =>
        File.WriteAllLines(fileName, inputActions.SelectMany(kv => kv.Value.bindings.Select((b, i) => (kv.Key, i, b.overridePath)))
            .Where(o => !string.IsNullOrEmpty(o.overridePath)).Select(o => $"{o.Key} {o.i} {o.overridePath}"));

    void LoadKeyBindings(string fileName)
    {
        if (!File.Exists(fileName)) return;
        foreach (var parts in File.ReadAllLines(fileName).Select(l => l.Split(' ')))
            if (parts.Length == 3 && Enum.TryParse(parts[0], out InputKey k) && int.TryParse(parts[1], out int i) && i < inputActions[k].bindings.Count)
                inputActions[k].ApplyBindingOverride(i, parts[2]);
    }

    IEnumerable<ButtonControl> Controls(InputKey key) =>
        inputActions[key].bindings.Select(b => InputSystem.FindControl(b.effectivePath) as ButtonControl).Where(c => c != null);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyDown(InputKey key) => Controls(key).Any(c => c.wasPressedThisFrame);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyHold(InputKey key) => Controls(key).Any(c => c.isPressed);
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyUp(InputKey key) => Controls(key).Any(c => c.wasReleasedThisFrame);
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool chatActive;
    void Awake() => instance = this;
}

// In a level the cursor is locked and hidden, unless something unlocked it for a while.
public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    internal float unlockedUntil;
    void Awake() => instance = this;
    public void Unlock(float seconds) => unlockedUntil = Mathf.Max(unlockedUntil, Time.unscaledTime + seconds);
    internal bool Unlocked => Time.unscaledTime < unlockedUntil;
    void Update() { if (!Unlocked) Cursor.visible = false; }
}

// Reads the game's keys every frame and prints each one it read, and prints its state when it
// changes: whether it can move and aim, and the cursor's.
public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    internal float movementOffUntil, aimingOffUntil;
    string state;
    void Awake() => instance = this;

    void Update()
    {
        foreach (InputKey k in Enum.GetValues(typeof(InputKey)))
            if (InputManager.instance.KeyDown(k)) Console.WriteLine("input " + k);
        var now = $"movement {(Time.unscaledTime < movementOffUntil ? "off" : "on")}, aiming {(Time.unscaledTime < aimingOffUntil ? "off" : "on")}, "
            + $"cursor {(CursorManager.instance.Unlocked ? "unlocked" : "locked")} {(Cursor.visible ? "visible" : "hidden")}";
        if (now != state) Console.WriteLine("player: " + (state = now));
    }
}

public static class SemiFunc
{
    // Each call holds the player still for a tenth of a second, so a caller repeats it every frame.
    public static void InputDisableMovement() { if (PlayerAvatar.instance) PlayerAvatar.instance.movementOffUntil = Time.unscaledTime + 0.1f; }
    public static void InputDisableAiming() { if (PlayerAvatar.instance) PlayerAvatar.instance.aimingOffUntil = Time.unscaledTime + 0.1f; }
}

public class EnergyUI : MonoBehaviour
{
    public static EnergyUI instance;
    public TextMeshProUGUI Text;
    void Awake() => instance = this;
}

public class HealthUI : MonoBehaviour
{
    public static HealthUI instance;
    public TextMeshProUGUI Text;
    void Awake() => instance = this;
}

public class MenuButtonPopUp : MonoBehaviour { }

public class MenuButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI buttonText;
    public string buttonTextString;
    public string originalText;
    public MenuButtonPopUp menuButtonPopUp;

    // What every menu listener does here: say which one was called.
    internal static void Clicked([CallerMemberName] string listener = null) => Console.WriteLine("clicked " + listener);
}

public class MenuPageMain : MonoBehaviour
{
    void Start() => Console.WriteLine("menu: main");
    public void ButtonEventHostGame() => MenuButton.Clicked();
    public void ButtonEventJoinGame() => MenuButton.Clicked();
    public void ButtonEventSettings() => MenuButton.Clicked();
    public void ButtonEventQuit() => MenuButton.Clicked();
}

public class MenuPageEsc : MonoBehaviour
{
    void Start() => Console.WriteLine("menu: pause");
    public void ButtonEventContinue() => MenuButton.Clicked();
    public void ButtonEventSettings() => MenuButton.Clicked();
    public void ButtonEventMainMenu() => MenuButton.Clicked();
    public void ButtonEventQuit() => MenuButton.Clicked();
}
