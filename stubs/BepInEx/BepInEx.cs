// Stand-in for the plug-in loader (namespaces BepInEx, BepInEx.Configuration, BepInEx.Logging),
// not the real loader: the plug-in base class, its attributes, the config file reader and the logger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Base of a plug-in: a logger named after the plug-in and its config file.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        ManualLogSource logger;
        ConfigFile config;

        BepInPlugin Info => GetType().GetCustomAttribute<BepInPlugin>();
        protected ManualLogSource Logger => logger ??= new ManualLogSource(Info.Name);
        protected ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working directory; tests may point it elsewhere.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A cfg file: [Section] lines, then Key = Value lines, # comments.</summary>
    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> values = new();
        readonly Dictionary<(string, string), object> entries = new();

        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line[1..^1].Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) values[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>The value from the file when it parses, else the default. The same key gives the same entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(defaultValue);
            if (values.TryGetValue((section, key), out var text))
            {
                try { entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception) { } // a value that does not parse keeps the default
            }
            entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }

        internal ConfigEntry(T defaultValue) { Value = defaultValue; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes "[Info   :Source] text" lines to the console and keeps them in Lines.</summary>
    public class ManualLogSource
    {
        /// <summary>Every line written by every source, oldest first.</summary>
        public static readonly List<string> Lines = new();

        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        void Write(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Lines.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}
