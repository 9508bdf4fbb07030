/*
 * The plugin pages, run from the game: browsing, editing each kind of setting, search and the
 * page reset, with every change in the plugin's file at once.
 */
using System.Linq;
using Xunit;

namespace ModDeck.Tests;

public class PageTests
{
    /// <summary>
    /// GUID of the sample plugin, whose settings file the checks read.
    /// </summary>
    const string Sample = "Test.Sample";

    [Fact]
    public void TheSideListLeadsToEachPluginsSectionsWithDetailsOnHover()
    {
        using var game = new GameSession();
        game.Open();
        Assert.True(game.At("Keys").y > game.At("ModDeck").y && game.At("ModDeck").y > game.At("Sample").y);
        // Side-list values count the shown settings: Sample binds twelve, hides ConfigVersion and
        // Secret, and so shows ten.
        Assert.Equal(("5", "10"), (game.Value("ModDeck"), game.Value("Sample")));
        game.Click("Sample");
        var screen = game.Screen().Select(l => l.text).ToList();
        Assert.Contains("v2.1.0   ·   Test.Sample   ·   10 settings", screen);
        // Sections come in bind order, each heading before its entries: GENERAL, then Greeting,
        // then TUNING.
        Assert.True(screen.IndexOf("GENERAL") < screen.IndexOf("Greeting") && screen.IndexOf("Greeting") < screen.IndexOf("TUNING"));
        Assert.DoesNotContain("Config Version", screen);
        Assert.DoesNotContain("Secret", screen);
        var (x, y) = game.At("Speed");
        game.Do($"move {x} {y}");
        // Hovering a row shows its key, section, description, default and range on one line.
        Assert.Contains(game.Screen(), l => l.text == "Speed  [Tuning] How fast. Default: 1.5   Range: 0 – 4");
        // The Keys page is longer than the pane: the wheel scrolls it.
        game.Click("Keys");
        var jump = game.At("Jump").y;
        game.Do("move 1000 500", "wheel -1");
        // One wheel notch down moves the Jump row by 96 units.
        Assert.Equal(jump + 96, game.At("Jump").y);
    }

    [Fact]
    public void TheWheelBringsPluginsBelowTheSideListsViewIntoIt()
    {
        using var game = new GameSession(morePlugins: "MorePlugins.dll");
        game.Open();
        Assert.False(game.Shows("Tool 14"));
        var (x, y) = game.At("Sample");
        // With the pointer on the side list, the wheel scrolls that list and brings Tool 14 into
        // reach; one notch back returns Sample to its first place.
        game.Do($"move {x} {y}", "wheel -1");
        game.Click("Tool 14");
        Assert.Contains(game.Screen(), l => l.text.Contains("Test.Tool14"));
        game.Do("wheel 1");
        Assert.Equal(y, game.At("Sample").y);
    }

    [Fact]
    public void EachKindOfSettingIsEditedAndSavedAtOnce()
    {
        using var game = new GameSession();
        game.Open();
        game.Click("Sample");
        // Each click saves at once. ON turns Enabled off, two steps right take Difficulty from
        // Normal past Hard round to Easy, and one step left takes Flavour from vanilla round to
        // mint.
        game.Click("ON", "Enabled");
        game.Click(">", "Difficulty");
        game.Click(">", "Difficulty");
        game.Click("<", "Flavour");
        // A drag to 176 of the slider's 330 units gives 2.133, kept at the range's step of 0.05.
        var (vx, vy) = game.At("1.5", "Speed");
        game.Do($"move {vx - 400} {vy}", "down", $"move {vx - 409 + 176} {vy}", "up");
        game.Click("5", "Max Count");
        // The typed 12 is above Max Count's top of 10, so 10 is saved.
        game.Do("key Backspace", "type 12", "key Enter");
        // A plain + adds a tenth, 2.5 to 2.6; with Shift it adds ten tenths, 2.6 to 3.6.
        game.Click("+", "Offset");
        game.Do("hold LeftShift");
        game.Click("+", "Offset");
        game.Do("release LeftShift");
        game.Click("hello", "Greeting");
        // Escape drops the typed text, so Greeting stays hello.
        game.Do("type  there", "key Escape");
        game.Click("hello", "Greeting");
        // A click outside the field keeps the typed "!", giving hello!.
        game.Do("type !", "click 700 200");
        game.Click("FF0000FF", "Tint");
        // Four Backspaces strip the last four digits of FF0000FF, and typing FF00 then gives
        // FF00FF00.
        game.Do("key Backspace", "key Backspace", "key Backspace", "key Backspace", "type FF00", "key Enter");
        var cfg = game.Config(Sample);
        foreach (var line in new[] { "Enabled = false", "Difficulty = Easy", "Flavour = mint", "Max_Count = 10", "Speed = 2.15",
                                     "Offset = 3.6", "Greeting = hello!", "Tint = FF00FF00" })
            Assert.Contains(line, cfg);
        game.Click("3.6", "Offset");
        game.Do("type x", "key Enter");
        // Text that is not a number is refused with a status line and leaves Offset at 3.6, as the
        // next click on "3.6" shows.
        Assert.Contains(game.Screen(), l => l.text == "Not a number.");
        // A value with more decimals than are shown keeps them when its edit ends untouched.
        game.Click("3.6", "Offset");
        game.Do("key Backspace", "key Backspace", "key Backspace", "type 1.23456", "key Enter");
        // The field opens on 1.235; clicking away at 700, 200 without typing writes nothing back.
        game.Click("1.235", "Offset");
        game.Do("click 700 200");
        Assert.Contains("Offset = 1.23456", game.Config(Sample));
        // Reset on a row puts only that entry back to its default.
        game.Click("Reset", "Enabled");
        Assert.Contains("Enabled = true", game.Config(Sample));
    }

    [Fact]
    public void SearchFiltersEveryPluginAndTheGameKeys()
    {
        using var game = new GameSession();
        game.Open();
        game.Click("Search...");
        game.Do("type keyzz");
        // A query that matches nothing shows a message and zero counts in the side list.
        Assert.True(game.Shows("Nothing matches."));
        Assert.Equal(("0", "0"), (game.Value("ModDeck"), game.Value("Sample")));
        game.Do("key Backspace", "key Backspace");
        var screen = game.Screen().Select(l => l.text).ToList();
        // Two Backspaces leave "key", which matches ModDeck's Open Key and Sample's Drop Key and
        // Show Key. That gives counts of 1 and 2, and Speed drops out.
        Assert.Contains("Search: key", screen);
        Assert.True(screen.IndexOf("SAMPLE") < screen.IndexOf("Drop Key  Tuning"));
        Assert.DoesNotContain("Speed  Tuning", screen);
        Assert.Equal(("1", "2"), (game.Value("ModDeck"), game.Value("Sample")));
        // Held, Backspace goes on deleting.
        game.Do("hold Backspace", "wait 1", "release Backspace", "type jump");
        Assert.True(game.Shows("GAME KEYS") && game.Shows("Jump"));
        // Escape clears the search, bringing back the placeholder and the normal page.
        game.Do("key Escape");
        Assert.True(game.Shows("Search..."));
        Assert.False(game.Shows("GAME KEYS"));
    }

    [Fact]
    public void ResetThisModWantsASecondClickWithinThreeSeconds()
    {
        using var game = new GameSession();
        game.Open();
        game.Click("Sample");
        game.Click("ON", "Enabled");
        game.Click("RESET THIS MOD");
        // Waiting 3.1 s lets the first click's arming lapse, so the next click arms again and
        // changes nothing; only the click on the relabelled button resets.
        game.Do("wait 3.1");
        game.Click("RESET THIS MOD");
        Assert.Contains("Enabled = false", game.Config(Sample));
        game.Click("CLICK AGAIN TO CONFIRM");
        Assert.Contains("Enabled = true", game.Config(Sample));
        Assert.True(game.Shows("Sample: every setting back to default."));
    }
}
