/*
 * The plugin as the loader joins it: loading, its settings file, and opening and closing the deck.
 */
using Xunit;

namespace ModDeck.Tests;

public class LoadTests
{
    [Fact]
    public void LoadingBindsTheSettingsWithinTheirLimitsAndPatchesTheGame()
    {
        // Values out of range or off the list are brought back within them when bound.
        using var game = new GameSession(configLines: "MenuScale = 5\nLanguage = de\n");
        var start = game.Do("wait 0.1");
        Assert.Contains("[Info   :   ModDeck] ModDeck 1.0.0 loaded", start);
        var cfg = game.Config("Norletia.ModDeck");
        foreach (var line in new[] { "OpenKey = F10", "ButtonInPauseMenu = true", "ButtonInMainMenu = true", "MenuScale = 1.3", "Language = auto" })
            Assert.Contains(line, cfg);
        // The patched main menu page got its button; the host object opens the deck in a level.
        Assert.True(game.Shows("MODS"));
        game.Do("level");
        game.Open();
        Assert.True(game.Shows("MODDECK"));
        Assert.DoesNotContain("input Jump", game.Do("key Space"));
    }

    [Fact]
    public void F10OpensTheDeckAndF10OrEscCloseItAfterTheOpeningDelay()
    {
        using var game = new GameSession();
        game.Do("key F10");
        Assert.True(game.Shows("Keys") && game.Shows("ModDeck"));
        game.Do("key Escape");
        Assert.True(game.Shows("MODDECK"));
        game.Do("wait 0.2", "key Escape");
        Assert.False(game.Shows("MODDECK"));
        game.Do("wait 0.4", "key F10", "wait 0.3", "key F10");
        Assert.False(game.Shows("MODDECK"));
        game.Do("level", "chat on", "wait 0.4", "key F10");
        Assert.False(game.Shows("MODDECK"));
        game.Do("chat off", "key F10");
        Assert.True(game.Shows("MODDECK"));
    }

    [Fact]
    public void MenuScaleScalesTheBoxAboutTheScreenCentre()
    {
        using var normal = new GameSession();
        normal.Open();
        using var large = new GameSession(configLines: "MenuScale = 1.3\n");
        large.Open();
        Assert.Equal(960 - (960 - normal.At("MODDECK").x) * 1.3, large.At("MODDECK").x, 0);
    }
}
