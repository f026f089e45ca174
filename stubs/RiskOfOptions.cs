// Stand-in for the in-game settings menu (RiskOfOptions): an option changes its config entry.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> options = new List<BaseOption>();

        /// <summary>
        /// Only stores the option; RiskOfOptions builds its menu entry from it.
        /// </summary>
        public static void AddOption(BaseOption option) => options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public readonly ConfigEntryBase ConfigEntry;

        protected BaseOption(ConfigEntryBase entry) => ConfigEntry = entry;
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> entry) : base(entry) { }
    }

    public class StringInputFieldOption : BaseOption
    {
        public StringInputFieldOption(ConfigEntry<string> entry) : base(entry) { }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class BaseOptionConfig { }
}
