/*
 * Stand-in for the BepInEx configuration: one file of sections and "Key = value" lines per
 * plugin, read when a setting is bound and written whole each time a value changes, with ranges
 * and lists of acceptable values, keyboard shortcuts, and the text form of each setting type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> read = new Dictionary<ConfigDefinition, string>();

        // Host part: made by the plugin base class; the values already in the file wait for their Bind.
        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    read[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public int Count => entries.Count;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var def = new ConfigDefinition(section, key);
            // A key bound again with another type fails here with an InvalidCastException, where
            // BepInEx throws an ArgumentException.
            var e = (ConfigEntry<T>)entries.FirstOrDefault(x => x.Definition.Equals(def));
            if (e != null) return e;
            e = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            entries.Add(e);
            // A value the file can't read keeps the default.
            if (read.TryGetValue(def, out var text)) try { e.SetSerializedValue(text); } catch (FormatException) { }
            Save();
            return e;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using var w = new StreamWriter(path);
            // Only bound entries are written, so a value in the file whose setting is never bound
            // is lost at the next save; BepInEx writes such values back, along with a plugin
            // header.
            foreach (var section in entries.GroupBy(e => e.Definition.Section))
            {
                w.WriteLine($"[{section.Key}]");
                w.WriteLine();
                foreach (var e in section)
                {
                    foreach (var line in (e.Description.Description ?? "").Split('\n')) w.WriteLine("## " + line);
                    w.WriteLine($"# Default value: {TomlTypeConverter.ConvertToString(e.DefaultValue, e.SettingType)}");
                    w.WriteLine($"{e.Definition.Key} = {e.GetSerializedValue()}");
                    w.WriteLine();
                }
            }
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            // A null description is accepted here and saved as one empty "## " line, where BepInEx
            // throws an ArgumentNullException.
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// Nothing checks that MinValue is below MaxValue, where BepInEx throws an
        /// ArgumentException when it isn't.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    // A value outside the list becomes the list's first.
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        /// <summary>
        /// An empty list is accepted here, and then Clamp throws IndexOutOfRangeException for any
        /// value; BepInEx rejects an empty list in the constructor.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, typeof(T), defaultValue, description)
        {
            this.file = file;
            value = Clamped(defaultValue);
        }

        T Clamped(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);

        // Changes are saved at once.
        public T Value
        {
            get => value;
            set
            {
                var v = Clamped(value);
                if (Equals(v, this.value)) return;
                this.value = v;
                file.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public struct KeyboardShortcut
    {
        readonly KeyCode[] modifiers;
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? Enumerable.Empty<KeyCode>();
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        // The main key went down this frame while every modifier is held.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        // Modifiers first, then the main key: "LeftControl + F5".
        public override string ToString() => MainKey == KeyCode.None ? "None" : string.Join(" + ", Modifiers.Append(MainKey));

        internal static KeyboardShortcut Parse(string text)
        {
            // An unknown key name throws here, which leaves the bound entry at its default;
            // BepInEx logs an error and gives an empty shortcut.
            var keys = text.Split('+').Select(s => s.Trim()).Where(s => s.Length > 0)
                .Select(s => (KeyCode)Enum.Parse(typeof(KeyCode), s, true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }
    }

    // The text form of each setting type, in the file and for Get/SetSerializedValue. A value that
    // can't be read throws a FormatException.
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType == typeof(Color))
            {
                var c = (Color)value;
                return string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => ((int)Math.Round(Mathf.Clamp01(f) * 255)).ToString("X2")));
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            try
            {
                value = value.Trim();
                // Strings are saved raw here, so one with a line break breaks the file; BepInEx
                // escapes them on save and unescapes them on read.
                if (valueType == typeof(string)) return value;
                if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
                if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Parse(value);
                if (valueType == typeof(Color))
                {
                    // RRGGBB or RRGGBBAA, with or without a leading #.
                    var hex = value.TrimStart('#');
                    if (hex.Length != 6 && hex.Length != 8) throw new FormatException("A colour is RRGGBB or RRGGBBAA.");
                    var b = Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f).ToArray();
                    return new Color(b[0], b[1], b[2], b.Length > 3 ? b[3] : 1f);
                }
                return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (!(e is FormatException)) { throw new FormatException(e.Message, e); }
        }
    }
}
