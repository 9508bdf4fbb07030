/*
 * Runs the game stand-in as a user does, with ModDeck, the sample plugin and any others asked for,
 * in a folder of its own, and talks to its command reader: each Do returns what the commands
 * printed, and the screen's labels tell where to click.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModDeck.Tests;

internal sealed class GameSession : IDisposable
{
    public readonly string Dir;
    readonly Process game;

    public GameSession(string dir = null, string lang = "en_US.UTF-8", string configLines = null, string morePlugins = null)
    {
        Dir = dir ?? Directory.CreateTempSubdirectory("moddeck").FullName;
        if (configLines != null)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(Dir, "BepInEx", "config", "Norletia.ModDeck.cfg"), "[General]\n" + configLines);
        }
        var bin = AppContext.BaseDirectory;
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var dll in new[] { "Game.dll", "ModDeck.dll", "SamplePlugin.dll", morePlugins }.Where(d => d != null)) start.ArgumentList.Add(Path.Combine(bin, dll));
        start.Environment["LC_ALL"] = start.Environment["LANG"] = lang;
        game = Process.Start(start);
    }

    // Sends the commands, then an unknown one whose answer marks the end of their output.
    public string Do(params string[] commands)
    {
        foreach (var c in commands) game.StandardInput.WriteLine(c);
        game.StandardInput.WriteLine("end");
        var lines = new List<string>();
        for (string l; (l = game.StandardOutput.ReadLine()) != "unknown command: end";)
            lines.Add(l ?? throw new Exception("the game stopped:\n" + string.Join("\n", lines)));
        Assert.DoesNotContain(lines, l => l.StartsWith("[Error"));
        return string.Join("\n", lines);
    }

    public List<(int x, int y, string text)> Screen() =>
        Do("screen").Split('\n').Where(l => l.StartsWith("label ")).Select(l => l.Split(' ', 4))
            .Select(p => (int.Parse(p[1]), int.Parse(p[2]), p[3])).ToList();

    public bool Shows(string text) => Screen().Any(l => l.text == text);

    // The label with that text; with a row, the one on the same line as that row's name.
    public (int x, int y) At(string text, string row = null)
    {
        var screen = Screen();
        var found = row == null ? screen.FirstOrDefault(l => l.text == text)
            : screen.FirstOrDefault(l => l.text == text && screen.Any(r => r.text.TrimStart('!', ' ') == row && r.y == l.y));
        Assert.True(found.text != null, $"'{text}' {row} not on screen:\n" + string.Join("\n", screen));
        return (found.x, found.y);
    }

    // The first label to the right of a row's name: its value or its key.
    public string Value(string row)
    {
        var screen = Screen();
        var name = screen.First(l => l.text.TrimStart('!', ' ') == row);
        return screen.Where(l => l.y == name.y && l.x > name.x).OrderBy(l => l.x).First().text;
    }

    public string Click(string text, string row = null)
    {
        var (x, y) = At(text, row);
        return Do($"click {x} {y}");
    }

    public string Open() => Do("key F10", "wait 0.3");

    public string Config(string guid) => File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", guid + ".cfg"));

    public void Dispose()
    {
        game.StandardInput.WriteLine("quit");
        if (!game.WaitForExit(10000)) game.Kill();
    }
}
