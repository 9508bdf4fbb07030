/*
 * The Keys page, run from the game: the game's bindings, every plugin's hotkeys, and clashes.
 */
using System.IO;
using Xunit;

namespace ModDeck.Tests;

public class KeysPageTests
{
    /// <summary>
    /// Parks the pointer at a point inside the page pane and turns the wheel ten notches down, so
    /// the plugin rows below the game keys come into view. Where the pointer sits picks what the
    /// wheel scrolls: the side-list test moves onto a side entry instead.
    /// </summary>
    static void ScrollToPlugins(GameSession game)
    {
        game.Do("move 1000 500");
        for (int i = 0; i < 10; i++) game.Do("wheel -1");
    }

    [Fact]
    public void GameKeysAreRebound_SavedForTheNextStart_AndReset()
    {
        // Declared outside the first session so the second one can start on the same folder and
        // read what the first one saved.
        string dir;
        using (var game = new GameSession())
        {
            dir = game.Dir;
            game.Open();
            // Clicking a binding's value starts a capture, and the next key becomes its binding:
            // Jump goes from SPACE to G, and Move forward from W to UpArrow.
            game.Click("SPACE", "Jump");
            game.Do("wait 0.2", "key G");
            game.Click("W", "Move forward");
            game.Do("wait 0.2", "key UpArrow");
            // A left click is a key only once the capture is 0.35 s old.
            var (x, y) = game.At("Q", "Tumble");
            // The second click comes 0.2 s into the capture, under 0.35 s, so it is ignored and
            // the row still reads PRESS A KEY...; the later click, at about 0.4 s, is taken as
            // LEFT BUTTON.
            game.Do($"click {x} {y}", "wait 0.2", $"click {x} {y}");
            Assert.Equal("PRESS A KEY...", game.Value("Tumble"));
            game.Do("wait 0.2", $"click {x} {y}");
            game.Click("LEFTSHIFT", "Sprint");
            // Escape ends the capture without binding, so Sprint keeps LEFTSHIFT.
            game.Do("wait 0.2", "key Escape");
            Assert.Equal(("G", "UPARROW", "LEFT BUTTON", "LEFTSHIFT"), (game.Value("Jump"), game.Value("Move forward"), game.Value("Tumble"), game.Value("Sprint")));
            // Reset puts back only Tumble's default, Q; Jump and Move forward keep their new keys.
            game.Click("Reset", "Tumble");
            Assert.Equal("Q", game.Value("Tumble"));
            // The file holds only bindings that differ from default, one per line as action,
            // binding index and path. Tumble was reset, so only Movement at index 1 and Jump at
            // index 0 are written.
            Assert.Equal(new[] { "Movement 1 <Keyboard>/upArrow", "Jump 0 <Keyboard>/g" }, File.ReadAllLines(Path.Combine(dir, "CurrentKeyBindings.es3")));
        }
        // A new session on the same folder reads that file at start, so in a level G and UpArrow
        // fire Jump and Movement before the deck is ever opened.
        using (var game = new GameSession(dir))
        {
            game.Do("level");
            Assert.Contains("input Jump", game.Do("key G"));
            Assert.Contains("input Movement", game.Do("key UpArrow"));
            game.Open();
            // The first click only arms the reset; the second, on the relabelled button, puts
            // every game key back and empties the file.
            game.Click("RESET GAME KEYS");
            game.Click("CLICK AGAIN TO CONFIRM");
            Assert.Equal(("SPACE", "W"), (game.Value("Jump"), game.Value("Move forward")));
            Assert.Empty(File.ReadAllLines(Path.Combine(dir, "CurrentKeyBindings.es3")));
        }
    }

    [Fact]
    public void PluginHotkeysTakeAKeyWithItsModifiers()
    {
        using var game = new GameSession();
        game.Open();
        ScrollToPlugins(game);
        // Rebinding a keyboard shortcut keeps the modifiers held with the key, shown Ctrl before
        // Alt whatever order they were pressed in.
        game.Click("LEFT CTRL + H", "Show Key");
        game.Do("wait 0.2", "hold LeftAlt", "hold RightCtrl", "key K", "release LeftAlt", "release RightCtrl");
        Assert.Equal("RIGHT CTRL + LEFT ALT + K", game.Value("Show Key"));
        game.Click("RIGHT CTRL + LEFT ALT + K", "Show Key");
        // A modifier pressed and released alone becomes the key itself, here RightShift with no
        // modifiers.
        game.Do("wait 0.2", "hold RightShift", "release RightShift");
        game.Click("G", "Drop Key");
        // Drop Key holds a single key code, so the held Shift is dropped and only K is stored.
        game.Do("wait 0.2", "hold LeftShift", "key K", "release LeftShift");
        game.Click("K", "Drop Key");
        // Escape leaves the capture with Drop Key unchanged at K, as the config check confirms.
        game.Do("wait 0.2", "key Escape");
        Assert.Contains("ShowKey = RightShift", game.Config("Test.Sample"));
        Assert.Contains("DropKey = K", game.Config("Test.Sample"));
        game.Click("K", "Drop Key");
        // OEM1 has no key code mods can use, so it is refused with a message, and Drop Key still
        // reads K.
        game.Do("wait 0.2", "key OEM1");
        Assert.True(game.Shows("This key can't be used by mods."));
        game.Click("K", "Drop Key");
        // Backspace clears the binding, which is saved as None.
        game.Do("wait 0.2", "key Backspace");
        Assert.Contains("DropKey = None", game.Config("Test.Sample"));
        // ModDeck's own key opens the deck once changed.
        game.Click("F10", "Open Key");
        // After F9 is bound, Escape closes the deck. F10, the old key, pressed after a 0.4 s wait,
        // opens nothing, while F9 opens the deck.
        game.Do("wait 0.2", "key F9", "wait 0.1", "key Escape", "wait 0.4", "key F10");
        Assert.False(game.Shows("MODDECK"));
        game.Do("key F9");
        Assert.True(game.Shows("MODDECK"));
    }

    [Fact]
    public void KeysUsedTwiceAreMarkedAndCounted()
    {
        using var game = new GameSession();
        game.Open();
        // With default keys nothing clashes, and the summary line ends with "No clash.".
        Assert.Contains(game.Screen(), l => l.text.EndsWith("No clash."));
        // Jump, ModDeck's OpenKey and the sample's DropKey on F10 are one clash.
        game.Click("SPACE", "Jump");
        game.Do("wait 0.2", "key F10");
        // Jump on F10 meets ModDeck's Open Key and is counted as one clash in the Keys entry's
        // value.
        Assert.Equal(("1 clash", "F10"), (game.Value("Keys"), game.Value("Jump")));
        ScrollToPlugins(game);
        game.Click("G", "Drop Key");
        // Drop Key also moves to F10; three entries on one key still count as one key used twice.
        game.Do("wait 0.2", "key F10");
        // A shortcut with modifiers is no clash: Ctrl + E beside Interact's E.
        game.Click("LEFT CTRL + H", "Show Key");
        game.Do("wait 0.2", "hold LeftCtrl", "key E", "release LeftCtrl");
        // Only entries on the clashing key get the "!" mark; Show Key, on Ctrl + E, stays
        // unmarked.
        Assert.True(game.Shows("! Drop Key") && game.Shows("! Open Key") && game.Shows("Show Key"));
        Assert.Contains(game.Screen(), l => l.text.EndsWith("1 key used twice (!)"));
        // Moving Drop Key back to G and Open Key to F9 leaves Jump alone on F10, so the summary
        // returns to "No clash.".
        game.Click("Reset", "Drop Key");
        game.Click("F10", "Open Key");
        game.Do("wait 0.2", "key F9");
        Assert.Contains(game.Screen(), l => l.text.EndsWith("No clash."));
    }
}
