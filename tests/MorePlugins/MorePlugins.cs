/*
 * Test data: fourteen small plugins in one assembly, each with one setting, so that the deck's side
 * list holds more entries than its view shows.
 */
using BepInEx;

namespace MorePlugins
{
    /// <summary>
    /// Base for the test plugins. Its Awake binds one int setting, General/Level, defaulting to 1,
    /// into each plugin's own config, so every subclass shows a single entry under its own name.
    /// </summary>
    public abstract class Tool : BaseUnityPlugin
    {
        protected void Awake() => Config.Bind("General", "Level", 1, "How much.");
    }

    /// <summary>
    /// Fourteen plugins that differ only in GUID and name. Tool 14 sits past the side list's view,
    /// where the wheel must bring it in, and its GUID Test.Tool14 shows on its page.
    /// </summary>
    [BepInPlugin("Test.Tool01", "Tool 01", "1.0.0")] public class Tool01 : Tool { }
    [BepInPlugin("Test.Tool02", "Tool 02", "1.0.0")] public class Tool02 : Tool { }
    [BepInPlugin("Test.Tool03", "Tool 03", "1.0.0")] public class Tool03 : Tool { }
    [BepInPlugin("Test.Tool04", "Tool 04", "1.0.0")] public class Tool04 : Tool { }
    [BepInPlugin("Test.Tool05", "Tool 05", "1.0.0")] public class Tool05 : Tool { }
    [BepInPlugin("Test.Tool06", "Tool 06", "1.0.0")] public class Tool06 : Tool { }
    [BepInPlugin("Test.Tool07", "Tool 07", "1.0.0")] public class Tool07 : Tool { }
    [BepInPlugin("Test.Tool08", "Tool 08", "1.0.0")] public class Tool08 : Tool { }
    [BepInPlugin("Test.Tool09", "Tool 09", "1.0.0")] public class Tool09 : Tool { }
    [BepInPlugin("Test.Tool10", "Tool 10", "1.0.0")] public class Tool10 : Tool { }
    [BepInPlugin("Test.Tool11", "Tool 11", "1.0.0")] public class Tool11 : Tool { }
    [BepInPlugin("Test.Tool12", "Tool 12", "1.0.0")] public class Tool12 : Tool { }
    [BepInPlugin("Test.Tool13", "Tool 13", "1.0.0")] public class Tool13 : Tool { }
    [BepInPlugin("Test.Tool14", "Tool 14", "1.0.0")] public class Tool14 : Tool { }
}
