// Stand-in for BepInEx.Configuration: a plugin's settings file, its entries, and their value ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>Settings kept in an ini-like file: a [Section] line, then "Key = Value" lines with # comments above them.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Comment, Func<object> Value)> entries = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Reads the value saved in the file, else writes the entry with its description and default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            AcceptableValueBase range = configDescription.AcceptableValues;
            string comment = $"## {configDescription.Description}\n# Setting type: {typeof(T).Name}\n# Default value: {Text(defaultValue)}\n"
                + (range == null ? "" : $"# Acceptable value range: {range.ToDescriptionString()}\n");
            // A second Bind of the same section and key adds another entry here and writes the key
            // twice. BepInEx gives back the entry already bound.
            entries.Add((section, key, comment, () => entry.Value));
            if (saved.TryGetValue((section, key), out string text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                if (range != null) entry.Value = (T)range.Clamp(entry.Value);
            }
            else
            {
                Save();
            }
            return entry;
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                sb.Append($"[{section.Key}]\n\n");
                foreach (var e in section) sb.Append($"{e.Comment}{e.Key} = {Text(e.Value())}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }

        internal static string Text(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here neither clamps it to the acceptable range nor saves the file. In
        /// BepInEx the setter clamps it and, with the default SaveOnConfigSet, saves.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags are dropped here. BepInEx keeps them in the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;

        public override string ToDescriptionString() => $"From {ConfigFile.Text(min)} to {ConfigFile.Text(max)}";
    }
}
