// Stand-in for the BepInEx mod loader's plug-in API: BaseUnityPlugin, BepInPlugin, ConfigFile,
// ConfigEntry<T> and ManualLogSource. ConfigFile.Bind reads "Key = Value" lines under
// "[Section]" of the plug-in's config file where one exists, else it gives the default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

    public static class Paths
    {
        // The folder of the plug-ins' config files; the host may point it elsewhere.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new Logging.ManualLogSource(info.Name);
        }

        public Configuration.ConfigFile Config { get; }
        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Only reads the file. saveOnInit is ignored and nothing is ever written, whereas BepInEx
        /// creates the file and saves each bound default with its description.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            if (!File.Exists(configPath))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            if (_values.TryGetValue(section + "\n" + key, out string text))
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T> { Value = value };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string sourceName) { _name = sourceName; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + _name + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + _name + "] " + data);
    }
}
