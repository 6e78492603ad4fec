// Stand-in for BepInEx's configuration file (BepInEx can't be had here): a real INI-like file with
// "[Section]", "## description" and "# Setting type/Default value" comment lines and "Key = Value" lines.
// Entries read from the file that nothing binds are kept as orphans and written back by Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public string Section { get; }
    public string Key { get; }

    /// <summary>
    /// Section and key are stored as given in this stub, unlike BepInEx, which throws
    /// ArgumentException for a key or section with surrounding whitespace or characters such as
    /// '=', '[' or a newline.
    /// </summary>
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
    public override int GetHashCode() => HashCode.Combine(Section, Key);
}

public abstract class ConfigEntryBase
{
    internal ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public string Description { get; }
    internal abstract Type SettingType { get; }

    internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, string description)
    {
        ConfigFile = file;
        Definition = definition;
        Description = description;
    }

    internal abstract string SerializedValue { get; }
    internal abstract string SerializedDefault { get; }
}

public class ConfigEntry<T> : ConfigEntryBase
{
    T value;

    public T DefaultValue { get; }
    internal override Type SettingType => typeof(T);

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
        : base(file, definition, description)
    {
        DefaultValue = defaultValue;
        value = defaultValue;
    }

    public T Value
    {
        get => value;
        // Unlike BepInEx, this stub has no SettingChanged event and no acceptable-value range, so
        // a new value is neither clamped nor announced; only the save happens.
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
            this.value = value;
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    // Sets the value read from the file without saving it again.
    internal void Load(string text) => value = ConfigFile.Parse(text, DefaultValue);

    internal override string SerializedValue => ConfigFile.Format(value);
    internal override string SerializedDefault => ConfigFile.Format(DefaultValue);
}

public class ConfigFile
{
    readonly List<ConfigEntryBase> entries = new();

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    // Entries found in the file that nothing has bound (yet), with their text values.
    Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath)) Read();
        else if (saveOnInit) Save();
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var def = new ConfigDefinition(section, key);
        var bound = entries.FirstOrDefault(e => e.Definition.Equals(def));
        if (bound != null) return (ConfigEntry<T>)bound;
        var entry = new ConfigEntry<T>(this, def, defaultValue, description);
        if (OrphanedEntries.Remove(def, out string text)) entry.Load(text);
        entries.Add(entry);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    void Read()
    {
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath, Encoding.UTF8))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
    }

    public void Save()
    {
        string dir = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // Unlike BepInEx, this stub never writes a header naming the owning plug-in and its GUID,
        // since its constructor takes no plug-in metadata.
        var sb = new StringBuilder();
        var sections = entries.Select(e => e.Definition.Section)
            .Concat(OrphanedEntries.Keys.Select(d => d.Section))
            .Distinct().OrderBy(s => s, StringComparer.Ordinal);
        foreach (string section in sections)
        {
            sb.Append('[').Append(section).Append("]\n\n");
            foreach (var e in entries.Where(e => e.Definition.Section == section))
            {
                if (!string.IsNullOrEmpty(e.Description))
                    foreach (string d in e.Description.Split('\n')) sb.Append("## ").Append(d.TrimEnd('\r')).Append('\n');
                sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                sb.Append("# Default value: ").Append(e.SerializedDefault).Append('\n');
                sb.Append(e.Definition.Key).Append(" = ").Append(e.SerializedValue).Append("\n\n");
            }
            foreach (var kv in OrphanedEntries.Where(kv => kv.Key.Section == section))
                sb.Append(kv.Key.Key).Append(" = ").Append(kv.Value).Append("\n\n");
        }
        File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
    }

    internal static string Format<T>(T value) => value switch
    {
        float f => f.ToString("R", CultureInfo.InvariantCulture),
        bool b => b ? "true" : "false",
        IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
        null => "",
        _ => value.ToString(),
    };

    // A value that can't be read as T leaves the default, as a hand-edited typo would in BepInEx.
    internal static T Parse<T>(string text, T fallback)
    {
        try
        {
            Type t = typeof(T);
            if (t == typeof(string)) return (T)(object)text;
            if (t.IsEnum) return (T)Enum.Parse(t, text, true);
            if (t == typeof(bool)) return (T)(object)bool.Parse(text);
            if (t == typeof(float)) return (T)(object)float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (t == typeof(int)) return (T)(object)int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
        {
            return fallback;
        }
    }
}
