/*
 * The rules the deck's jobs rest on, called inside this process on the plugin as the loader
 * stand-in loaded it: what is hidden, ranges and numbers, text input, choices, search matching,
 * labels and values as shown, and the key helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ModDeck.Tests;

public class RuleTests
{
    static readonly ConfigFile cfg;

    /// <summary>
    /// Runs once before any test. It moves the working folder to a fresh temp folder, where
    /// rules.cfg is created. It loads the plugin through the Chainloader and fixes the language to
    /// English so status text compares as written. It also calls Deck.Ensure before anything reads
    /// Deck.Instance.
    /// </summary>
    static RuleTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("moddeck-rules").FullName);
        Chainloader.Load(new[] { typeof(Plugin).Assembly.Location });
        Plugin.CfgLanguage.Value = "en";
        Deck.Ensure();
        cfg = new ConfigFile("rules.cfg");
    }

    /// <summary>
    /// Covers both static and instance non-public members.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>
    /// Invokes a non-public Deck method by name: on no target when the method is static, and on
    /// Deck.Instance otherwise. The name must match a single method. Invoke writes out parameters
    /// back into args, which the Range test reads.
    /// </summary>
    static object Call(string name, params object[] args)
    {
        var m = typeof(Deck).GetMethod(name, Private);
        return m.Invoke(m.IsStatic ? null : Deck.Instance, args);
    }

    /// <summary>
    /// Reads the text of the deck's private status label, where edits report their result.
    /// </summary>
    static string Status => ((TextMeshProUGUI)typeof(Deck).GetField("statusText", Private).GetValue(Deck.Instance)).text;

    /// <summary>
    /// Binds into section Rules with the description "About " plus the key; the accepted values and
    /// tags go into the description, where the hiding and range rules look.
    /// </summary>
    static ConfigEntry<T> Bind<T>(string key, T value, AcceptableValueBase accepted = null, params object[] tags) =>
        cfg.Bind("Rules", key, value, new ConfigDescription("About " + key, accepted, tags));

    /// <summary>
    /// Carries Browsable as a field, to test the hiding rule beside an anonymous type that carries
    /// it as a property.
    /// </summary>
    class Marker { public bool Browsable; }

    [Fact]
    public void ConfigVersionAndHidingTagsHideAnEntry()
    {
        // An entry is hidden by the key "Config Version", by the tag hidefromrepoconfig, or by a
        // tag whose Browsable is false, as a field or a property. A true Browsable and an
        // unrelated string tag leave it shown.
        bool Hidden(ConfigEntryBase e) => (bool)Call("Hidden", e);
        Assert.True(Hidden(Bind("Config Version", 1)));
        Assert.True(Hidden(Bind("Tagged", 1, null, "hidefromrepoconfig")));
        Assert.True(Hidden(Bind("Field", 1, null, new Marker { Browsable = false })));
        Assert.True(Hidden(Bind("Property", 1, null, new { Browsable = false })));
        Assert.False(Hidden(Bind("Shown", 1, null, new Marker { Browsable = true }, "Other")));
    }

    [Fact]
    public void OnlyAnIncreasingRangeIsARange()
    {
        var args = new object[] { Bind("Ranged", 5, new AcceptableValueRange<int>(-2, 10)), 0d, 0d };
        // An int range of -2 to 10 counts as a range, and its bounds come back as doubles through
        // the out slots.
        Assert.True((bool)Call("Range", args));
        Assert.Equal((-2d, 10d), ((double)args[1], (double)args[2]));
        // Equal bounds and a list of values are not ranges.
        Assert.False((bool)Call("Range", Bind("Flat", 1f, new AcceptableValueRange<float>(1f, 1f)), 0d, 0d));
        Assert.False((bool)Call("Range", Bind("Listed", "a", new AcceptableValueList<string>("a", "b")), 0d, 0d));
    }

    [Fact]
    public void NumbersAreClampedThenIntegersRoundedToEven()
    {
        var ranged = Bind("Clamped", 0, new AcceptableValueRange<int>(0, 10));
        // 12.6 is clamped to the top, 10. Unranged integers round half to even, 2.5 to 2 and 3.5
        // to 4, while a decimal keeps 2.5.
        Call("SetNumber", ranged, 12.6);
        var integer = Bind("Integer", 0);
        Call("SetNumber", integer, 2.5);
        var halves = Bind("Halves", 0L);
        Call("SetNumber", halves, 3.5);
        var money = Bind("Money", 0m);
        Call("SetNumber", money, 2.5);
        Assert.Equal((10, 2, 4L, 2.5m), (ranged.Value, integer.Value, halves.Value, money.Value));
    }

    [Fact]
    public void StepsAreATenthBelowTenAndOneFromTenTimesTenWithShift()
    {
        var small = Bind("Small", 3.2f);
        // 3.2 is below ten, so it steps by a tenth to 3.3; float error is rounded off before
        // comparing.
        Call("Step", small, 1);
        var large = Bind("Large", -12.0);
        // -12 is ten or more in size, so it steps by one to -11.
        Call("Step", large, 1);
        var whole = Bind("Whole", 5);
        // Shift is held only around the next call, so later tests see no held key. An int steps by
        // one, or by ten with Shift, so 5 − 10 = −5.
        Keyboard.current[Key.RightShift].Set(true);
        Call("Step", whole, -1);
        Keyboard.current[Key.RightShift].Set(false);
        Assert.Equal((3.3f, -11.0, -5), ((float)Math.Round(small.Value, 3), large.Value, whole.Value));
    }

    [Fact]
    public void TypedTextIsReadForEachTypeOrRefused()
    {
        var speed = Bind("Speed", 1f, new AcceptableValueRange<float>(0f, 4f));
        // Spaces are trimmed and a comma is read as the decimal point; the status names the entry
        // and its new value.
        Call("SetFromText", speed, " 1,5 ");
        Assert.Equal((1.5f, "Speed = 1.5"), (speed.Value, Status));
        // Unreadable text leaves the value as it was and sets the status.
        Call("SetFromText", speed, "fast");
        Assert.Equal((1.5f, "Not a number."), (speed.Value, Status));
        // 9 is outside 0–4 and is clamped to 4.
        Call("SetFromText", speed, "9");
        Assert.Equal(4f, speed.Value);
        var text = Bind("Text", "x");
        // A string entry accepts even empty text.
        Call("SetFromText", text, "");
        Assert.Equal("", text.Value);
        var tint = Bind("Tint", Color.white);
        // A colour reads hex with a leading #; a colour name is refused with a status beginning
        // "Invalid value: ".
        Call("SetFromText", tint, "#00FF00");
        Assert.Equal(new Color(0f, 1f, 0f), tint.Value);
        Call("SetFromText", tint, "green");
        Assert.StartsWith("Invalid value: ", Status);
    }

    [Fact]
    public void ChoicesWrapAroundBothWays()
    {
        var day = Bind("Day", DayOfWeek.Sunday);
        // Choices gives the values to cycle through: an enum's members, or an accepted list's
        // entries.
        var days = (Array)Call("Choices", day);
        // Stepping back from Sunday, the first member, wraps to Saturday, the last; stepping
        // forward returns to Sunday.
        Call("Cycle", day, days, -1);
        Assert.Equal(DayOfWeek.Saturday, day.Value);
        Call("Cycle", day, days, 1);
        Assert.Equal(DayOfWeek.Sunday, day.Value);
        var flavour = Bind("Flavour", "b", new AcceptableValueList<string>("a", "b", "c"));
        var flavours = (Array)Call("Choices", flavour);
        // From b, two steps go to c and then wrap to a.
        Call("Cycle", flavour, flavours, 1);
        Call("Cycle", flavour, flavours, 1);
        Assert.Equal("a", flavour.Value);
    }

    [Fact]
    public void SearchMatchesThePluginNameKeySectionOrDescriptionInAnyCase()
    {
        // Mod is a private nested class, built by reflection with only its Name set, so Match can
        // be called without a loaded plugin.
        var mod = Activator.CreateInstance(typeof(Deck).GetNestedType("Mod", BindingFlags.NonPublic));
        mod.GetType().GetField("Name").SetValue(mod, "Sample");
        var glow = cfg.Bind("Visuals", "Glow", 1, "Makes things shine.");
        var search = typeof(Deck).GetField("search", Private);
        // Sets the deck's private search text and asks whether the entry matches it.
        bool Match(string q) { search.SetValue(Deck.Instance, q); return (bool)Call("Match", mod, glow); }
        // An empty query matches everything; otherwise a match on the plugin name, key, section or
        // description counts, in any case.
        Assert.True(Match("") && Match("SAM") && Match("glow") && Match("visu") && Match("Shine"));
        Assert.False(Match("zzz"));
        // The search text goes back to empty, because Deck.Instance is shared with other tests.
        search.SetValue(Deck.Instance, "");
    }

    [Fact]
    public void KeysReadAsWordsAndValuesAsTyped()
    {
        // A change from lower to upper case splits words, a run of capitals stays whole, and
        // underscores become spaces with the case kept.
        Assert.Equal(("Max Speed", "HUDScale", "max speed"), ((string)Call("Pretty", "MaxSpeed"), (string)Call("Pretty", "HUDScale"), (string)Call("Pretty", "max_speed")));
        string Format(ConfigEntryBase e) => (string)Call("Format", e);
        // Floats show three decimals and a whole double shows no point. A bool shows On and Alpha5
        // its digit. A shortcut shows its modifiers first, and a colour shows eight hex digits in
        // RGBA order.
        Assert.Equal(new[] { "1.235", "2", "On", "5", "Left Ctrl + F5", "00FF00FF" }, new[] { Format(Bind("F", 1.23456f)), Format(Bind("D", 2.0)),
            Format(Bind("B", true)), Format(Bind("K", KeyCode.Alpha5)), Format(Bind("S", new KeyboardShortcut(KeyCode.F5, KeyCode.LeftControl))),
            Format(Bind("C", new Color(0f, 1f, 0f))) });
    }

    [Fact]
    public void PressedKeysBecomeKeyCodesByLetterDigitNumpadTableOrName()
    {
        var kb = Keyboard.current;
        // Letters map by name, digits to Alpha and the numpad to Keypad, and Enter maps to Return.
        // OEM1 has no key code and gives None.
        Assert.Equal(new[] { KeyCode.Q, KeyCode.Alpha0, KeyCode.Alpha3, KeyCode.Keypad4, KeyCode.Return, KeyCode.F5, KeyCode.None },
            new[] { Key.Q, Key.Digit0, Key.Digit3, Key.Numpad4, Key.Enter, Key.F5, Key.OEM1 }.Select(k => Keys.ToKeyCode(kb[k])));
    }

    [Fact]
    public void AKeysPathAndItsKeyCodeGiveOneToken()
    {
        // For every keyboard key that has a key code, its control path and its key code must give
        // the same token, so game bindings and plugin keys can be compared.
        foreach (var kc in Keyboard.current.allKeys)
            if (Keys.ToKeyCode(kc) is var code && code != KeyCode.None)
                Assert.Equal(Keys.TokenOfPath("<Keyboard>/" + kc.name), Keys.TokenOfKeyCode(code));
        // Mouse1 matches the right mouse button, and a gamepad path gives no token.
        Assert.Equal(Keys.TokenOfPath("<Mouse>/rightButton"), Keys.TokenOfKeyCode(KeyCode.Mouse1));
        Assert.Null(Keys.TokenOfPath("<Gamepad>/buttonSouth"));
    }

    [Fact]
    public void HotkeysShowAndStoreWithTheirModifiers()
    {
        // Digits drop the Alpha prefix, numpad keys read Num, and Right Alt reads Alt Gr.
        Assert.Equal(new[] { "5", "Num 7", "Left Ctrl", "Alt Gr", "F5" }, new[] { KeyCode.Alpha5, KeyCode.Keypad7, KeyCode.LeftControl, KeyCode.RightAlt, KeyCode.F5 }.Select(Keys.KeyName));
        var shortcut = Bind("Shortcut", KeyboardShortcut.Empty);
        var key = Bind("Key", KeyCode.G);
        // A shortcut entry stores the held modifiers; a single-key entry keeps only K.
        Keys.ModSet(shortcut, KeyCode.K, new List<KeyCode> { KeyCode.LeftAlt });
        Keys.ModSet(key, KeyCode.K, new List<KeyCode> { KeyCode.LeftAlt });
        Assert.Equal(("Left Alt + K", "K"), (Keys.ModDisplay(shortcut), Keys.ModDisplay(key)));
        // No key and no modifiers are stored as None.
        Keys.ModSet(shortcut, KeyCode.None, new List<KeyCode>());
        Assert.Equal("None", shortcut.GetSerializedValue());
        // A shortcut with a modifier but no main key shows as lowercase none.
        shortcut.Value = new KeyboardShortcut(KeyCode.None, KeyCode.LeftAlt);
        Assert.Equal("none", Keys.ModDisplay(shortcut));
    }

    [Fact]
    public void HeldModifiersComeOncePerGroupInOrderLeavingOutThePressedKeysGroup()
    {
        var kb = Keyboard.current;
        var held = new[] { Key.LeftAlt, Key.RightShift, Key.LeftShift, Key.RightCtrl };
        // Four modifiers stay held across two calls and are all released before the asserts, so a
        // failing assert leaves no key down for later tests.
        foreach (var k in held) kb[k].Set(true);
        var all = Keys.HeldModifiers(Key.K);
        var notShift = Keys.HeldModifiers(Key.LeftShift);
        foreach (var k in held) kb[k].Set(false);
        // One modifier comes per group, in Ctrl, Shift, Alt order; of the two Shifts held, only
        // RightShift is returned.
        Assert.Equal(new[] { KeyCode.RightControl, KeyCode.RightShift, KeyCode.LeftAlt }, all);
        // Pressing LeftShift itself drops the Shift group.
        Assert.Equal(new[] { KeyCode.RightControl, KeyCode.LeftAlt }, notShift);
    }
}
