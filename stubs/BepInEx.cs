// Stand-in for the BepInEx 5 mod loader (BepInEx, BepInEx.Configuration, BepInEx.Bootstrap) and for the
// Mirror networking library, which cannot run here. The loader finds the plug-in class and adds it to
// the scene; the config file is a plain "[Section]" / "Key = Value" text file named after the guid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version) {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public static class Paths {
        /// <summary>The folder of the config files; the host's part may point it elsewhere.</summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin() {
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        /// <summary>Adds the assembly's [BepInPlugin] class as a component of a new object in the scene.</summary>
        public static BaseUnityPlugin LoadPlugin(Assembly assembly) {
            Type pluginType = assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
        }
    }
}

namespace BepInEx.Configuration {
    public class ConfigEntry<T> {
        private readonly Action<string> Store;
        private T Current;

        internal ConfigEntry(T value, Action<string> store) {
            Store = store;
            Value = value;
        }

        public T Value {
            get => Current;
            set {
                Current = value;
                Store(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }

    public class ConfigFile {
        private readonly string FilePath;
        // Values as text, by section and key: read from the file, then kept up to date by the entries.
        private readonly Dictionary<(string Section, string Key), string> Values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string Section, string Key), string> Descriptions = new Dictionary<(string, string), string>();

        public ConfigFile(string path) {
            FilePath = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0]) {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]")) {
                    section = text.Substring(1, text.Length - 2);
                } else if (!text.StartsWith("#") && text.Contains('=')) {
                    Values[(section, text.Substring(0, text.IndexOf('=')).Trim())] = text.Substring(text.IndexOf('=') + 1).Trim();
                }
            }
        }

        // A value already in the file wins over the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            T value = defaultValue;
            if (Values.TryGetValue((section, key), out string text)) {
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            Descriptions[(section, key)] = description;
            ConfigEntry<T> entry = new ConfigEntry<T>(value, stored => Values[(section, key)] = stored);
            Save();
            return entry;
        }

        public void Save() {
            List<string> lines = new List<string>();
            foreach (IGrouping<string, (string Section, string Key)> section in Values.Keys.GroupBy(name => name.Section)) {
                lines.Add("[" + section.Key + "]");
                foreach ((string Section, string Key) name in section) {
                    if (Descriptions.TryGetValue(name, out string description)) {
                        lines.Add("## " + description);
                    }
                    lines.Add(name.Key + " = " + Values[name]);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, lines);
        }
    }
}

namespace Mirror {
    public class NetworkBehaviour : MonoBehaviour {
        /// <summary>True on a client of another player's world; the host's part sets it.</summary>
        public bool isClientOnly;
    }

    public class NetworkReader {
    }
}
