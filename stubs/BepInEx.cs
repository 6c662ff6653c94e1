// Stand-in for the mod loader (namespaces BepInEx, BepInEx.Configuration, BepInEx.Logging): only the
// members that src/Plugin.cs calls. ConfigFile reads and writes a real settings file.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// Writes straight to the console, whereas BepInEx passes the message on to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(T value)
    {
        /// <summary>
        /// Value is fixed at construction here, whereas in BepInEx it can also be assigned, which
        /// updates the entry.
        /// </summary>
        public T Value { get; } = value;
    }

    /// <summary>
    /// A settings file of "[Section]" headers and "Key = value" lines; "#" lines are comments.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> fileValues = new();
        private readonly List<(string Section, string Key, string Value, string Description)> bound = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }

            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                }
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and int equals)
                {
                    fileValues[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same key twice adds a second line to the file here, whereas BepInEx hands
        /// back the entry it already has.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = fileValues.TryGetValue((section, key), out string? text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            bound.Add((section, key, Convert.ToString(value, CultureInfo.InvariantCulture)!, description));
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            var lines = new List<string>();
            foreach (var group in bound.GroupBy(entry => entry.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var entry in group)
                {
                    lines.Add("");
                    lines.AddRange(entry.Description.Split('\n').Select(line => "## " + line));
                    lines.Add($"{entry.Key} = {entry.Value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllLines(path, lines);
        }
    }
}
