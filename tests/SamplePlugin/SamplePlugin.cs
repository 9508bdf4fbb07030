/*
 * Test data: a plugin a user might write, with a setting of each kind in two sections, plus the
 * bookkeeping entries that the deck hides.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace SamplePlugin
{
    /// <summary>
    /// Difficulty's choices, cycled in this order and wrapping from Hard to Easy.
    /// </summary>
    public enum Mode { Easy, Normal, Hard }

    [BepInPlugin("Test.Sample", "Sample", "2.1.0")]
    public class Sample : BaseUnityPlugin
    {
        void Awake()
        {
            // Twelve entries are bound. ConfigVersion and Secret, tagged Hidden, are kept off the
            // page, so ten show.
            Config.Bind("General", "Enabled", true, "Turns the sample on.");
            Config.Bind("General", "Difficulty", Mode.Normal, "How hard the game is.");
            // Flavour accepts only these three, so the deck cycles through them instead of taking
            // typed text.
            Config.Bind("General", "Flavour", "vanilla", new ConfigDescription("Which flavour.", new AcceptableValueList<string>("vanilla", "chocolate", "mint")));
            Config.Bind("General", "Greeting", "hello", "Said at start.");
            Config.Bind("General", "ConfigVersion", 3, "Bookkeeping.");
            Config.Bind("General", "Secret", "hidden", new ConfigDescription("Not for users.", null, "Hidden"));
            // Max_Count shows as Max Count, and its range of 0 to 10 clamps typed values.
            Config.Bind("Tuning", "Max_Count", 5, new ConfigDescription("How many at most.", new AcceptableValueRange<int>(0, 10)));
            Config.Bind("Tuning", "Speed", 1.5f, new ConfigDescription("How fast.", new AcceptableValueRange<float>(0f, 4f)));
            Config.Bind("Tuning", "Offset", 2.5f, "Any number.");
            Config.Bind("Tuning", "Tint", new Color(1f, 0f, 0f), "Colour of the glow.");
            // DropKey takes a single key code, while ShowKey takes a key with modifiers.
            Config.Bind("Tuning", "DropKey", KeyCode.G, "Drops what is held.");
            Config.Bind("Tuning", "ShowKey", new KeyboardShortcut(KeyCode.H, KeyCode.LeftControl), "Shows the panel.");
        }
    }
}
