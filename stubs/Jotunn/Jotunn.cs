// Stand-in for Jotunn, the Valheim modding library: its GUID, the network-compatibility attribute, the
// configuration-manager attributes, and the managers for translations and console commands.
using System;
using System.Collections.Generic;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforce, VersionStrictness strictness)
        {
            EnforceModOnClients = enforce;
            EnforceSameVersion = strictness;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool? ShowRangeAsPercent;
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args, Terminal context);
    }

    public class CustomLocalization
    {
        /// <summary>Words for the game's current language go to its Localization.</summary>
        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            // Words for any other language are dropped here. Jotunn keeps translations for every
            // language it is given.
            if (language != Localization.instance.m_language) return;
            foreach (KeyValuePair<string, string> word in words) Localization.instance.m_words[word.Key] = word.Value;
        }
    }
}

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly Entities.CustomLocalization localization = new Entities.CustomLocalization();

        public Entities.CustomLocalization GetLocalization() => localization;
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public List<Entities.ConsoleCommand> CustomCommands { get; } = new List<Entities.ConsoleCommand>();

        public void AddConsoleCommand(Entities.ConsoleCommand cmd) => CustomCommands.Add(cmd);
    }
}
