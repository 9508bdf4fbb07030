/*
 * Jobs run from the game's own menus and levels: the MODS button, the game's keys held back while
 * the deck is open, and the deck's language.
 */
using Xunit;

namespace ModDeck.Tests;

public class MenuTests
{
    [Fact]
    public void ModsButtonGoesBelowTheLowestButtonAndOnlyOpensTheDeck()
    {
        using var game = new GameSession();
        var (settings, quit, mods) = (game.At("Settings"), game.At("Quit"), game.At("MODS"));
        // MODS sits one button spacing below Quit, with the spacing taken from Settings to Quit.
        // For example, with Settings at y 300 and Quit at y 250, MODS is expected at y 200, at
        // Quit's x.
        Assert.Equal((quit.x, quit.y - (settings.y - quit.y)), mods);
        // The clone dropped the Settings listener it was copied from.
        Assert.DoesNotContain("clicked", game.Click("MODS"));
        Assert.True(game.Shows("MODDECK"));
        // While the deck covers the screen, the menu under it takes no click.
        Assert.DoesNotContain("clicked", game.Do($"click {settings.x} {settings.y}"));
        // The 0.3 s wait passes the deck's opening delay, so Escape closes it before the level and
        // pause menu are opened.
        game.Do("wait 0.3", "key Escape", "level", "pause");
        var (main, pauseQuit, pauseMods) = (game.At("Main Menu"), game.At("Quit"), game.At("MODS"));
        // The pause menu follows the same rule, with Main Menu above Quit giving the spacing.
        Assert.Equal((pauseQuit.x, pauseQuit.y - (main.y - pauseQuit.y)), pauseMods);
        // Quit still answers its own click, so the pause menu's original buttons keep their
        // listeners.
        Assert.Contains("clicked ButtonEventQuit", game.Click("Quit"));
    }

    [Fact]
    public void NoModsButtonWhereItsSettingIsOff()
    {
        using var game = new GameSession(configLines: "ButtonInMainMenu = false\nButtonInPauseMenu = false\n");
        Assert.False(game.Shows("MODS"));
        game.Do("level", "pause");
        // Continue shows that the pause menu is up, so the missing MODS comes from the setting.
        Assert.True(game.Shows("Continue"));
        Assert.False(game.Shows("MODS"));
    }

    [Fact]
    public void TheGameReadsNoKeyWhileTheDeckIsOpenNorJustAfter()
    {
        using var game = new GameSession();
        Assert.Contains("player: movement on, aiming on, cursor locked hidden", game.Do("level"));
        Assert.Contains("input Jump", game.Do("key Space"));
        Assert.Contains("player: movement off, aiming off, cursor unlocked visible", game.Open());
        // With the deck open, keys and the right mouse button reach no game input.
        Assert.DoesNotContain("input", game.Do("key Space", "key Q", "button right"));
        Assert.DoesNotContain("input", game.Do("key Escape", "key Space"));
        // The Space pressed right after Escape still reaches nothing. Only after 0.3 s does Jump
        // come through, with movement, aiming and the locked, hidden cursor back.
        var later = game.Do("wait 0.3", "key Space");
        Assert.Contains("input Jump", later);
        Assert.Contains("player: movement on, aiming on, cursor locked hidden", later);
    }

    /// <summary>
    /// A set language wins over the system locale, and auto follows the locale. So fr_CA gets
    /// French, while a German locale gets English.
    /// </summary>
    [Theory]
    [InlineData("fr", "en_US.UTF-8", "Touches")]
    [InlineData("en", "fr_FR.UTF-8", "Keys")]
    [InlineData("auto", "fr_CA.UTF-8", "Touches")]
    [InlineData("auto", "de_DE.UTF-8", "Keys")]
    public void TheLanguageSettingOrElseTheSystemsPicksTheText(string language, string system, string keys)
    {
        using var game = new GameSession(lang: system, configLines: $"Language = {language}\n");
        game.Open();
        Assert.True(game.Shows(keys));
        Assert.True(game.Shows(keys == "Keys" ? "Search..." : "Rechercher..."));
    }
}
