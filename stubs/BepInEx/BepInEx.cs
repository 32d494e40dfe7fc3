// Stand-in for BepInEx: the plug-in base class and its attributes, and the config file, which really reads and writes its .cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are dropped in this stub, whereas BepInEx keeps the dependency GUID, uses
        /// it to order loading and skips plug-ins whose dependencies are missing.
        /// </summary>
        public BepInDependency(string dependencyGUID, string minimumDependencyVersion = null) { }
    }

    public static class Paths
    {
        public static string ConfigPath = "BepInEx/config";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public BepInEx.Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new BepInEx.Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigFile file;
        T value;
        public T Value { get => value; set { this.value = value; file.Save(); } }
        public override object BoxedValue => value;
        internal void Load(T v) => value = v;
    }

    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// saveOnInit is ignored here, so no file is written until the first Bind; BepInEx writes a
        /// new file at once when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// A second Bind of the same section and key adds another entry here and writes it twice;
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { file = this, Section = section, Key = key, DefaultValue = defaultValue, Description = description?.Description };
            entry.Load(defaultValue);
            if (read.TryGetValue((section, key), out string text))
            {
                try { entry.Load((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (FormatException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            if (Path.GetDirectoryName(path) is string dir && dir.Length > 0) Directory.CreateDirectory(dir);
            using StreamWriter w = new StreamWriter(path);
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                w.WriteLine("[" + group.Key + "]");
                foreach (ConfigEntryBase e in group)
                {
                    w.WriteLine();
                    w.WriteLine("## " + e.Description);
                    w.WriteLine("# Setting type: " + e.BoxedValue.GetType().Name);
                    w.WriteLine("# Default value: " + Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                    w.WriteLine(e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture));
                }
                w.WriteLine();
            }
        }
    }
}
