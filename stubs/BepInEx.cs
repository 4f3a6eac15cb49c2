// Stand-in for the mod loader BepInEx: the plug-in attributes, the plug-in base class, its config
// file and its log source.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, while BepInEx keeps it on the attribute as
        /// its Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string processName)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(T value)
    {
        /// <summary>
        /// Setting Value here writes nothing to the file, unlike BepInEx, whose config file saves
        /// after each set by default.
        /// </summary>
        public T Value { get; set; } = value;
    }

    /// <summary>
    /// The options file: "key = value" lines under "[section]" lines, each with its description as a
    /// "#" line above it.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _saved = new();
        private readonly List<(string Section, string Key, string Description, Func<object?> Value)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;

            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var equals and > 0)
                    _saved[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        /// <summary>
        /// Binding a section and key that are already bound adds a second entry here, where BepInEx
        /// hands back the existing entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(_saved.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
            _entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        private void Save()
        {
            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var e in section)
                    lines.AddRange(["", $"# {e.Description}", $"{e.Key} = {Convert.ToString(e.Value(), CultureInfo.InvariantCulture)}"]);
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllLines(_path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}
