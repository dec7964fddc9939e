// Stand-in for the BepInEx plug-in loader: the plug-in attributes, BaseUnityPlugin with its
// config file, logger and info, ConfigFile and ConfigEntry kept in BepInEx/config/<GUID>.cfg under
// the working folder, ManualLogSource printing each line, and the chainloader that finds and
// starts the plug-ins of a folder. Only what the add-on and the host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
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
        public string DependencyGUID { get; }
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
    }

    public class PluginInfo
    {
        /// <summary>The path of the plug-in's DLL.</summary>
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>
        /// The config folder sits under the current working folder in this stub, whereas BepInEx
        /// places it under its own root folder beside the game.
        /// </summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>Config, Logger and Info are ready before the plug-in's Awake.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos[meta.GUID];
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
            Logger = new ManualLogSource(meta.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal object Default;
        internal abstract object Boxed { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T m_value;

        /// <summary>
        /// Value has no setter in this stub, so a plug-in cannot change a setting; in BepInEx,
        /// ConfigEntry&lt;T&gt;.Value can be set, which raises SettingChanged and by default saves
        /// the file.
        /// </summary>
        public T Value => m_value;
        internal override object Boxed { get => m_value; set => m_value = (T)value; }
    }

    /// <summary>Values already in the file are read back when a setting is bound; every bind
    /// writes the file with each setting's section, description, default and value.</summary>
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> m_read = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int eq && eq > 0)
                    m_read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice here makes a second entry and writes it twice;
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var e = new ConfigEntry<T> { Section = section, Key = key, Description = description, Default = defaultValue };
            e.Boxed = defaultValue;
            if (m_read.TryGetValue((section, key), out var text))
            {
                try { e.Boxed = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) { }
            }
            m_entries.Add(e);
            Save();
            return e;
        }

        static string Text(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        internal void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n");
                foreach (var e in section)
                    sb.Append("\n## ").Append(e.Description).Append("\n# Default value: ").Append(Text(e.Default))
                      .Append('\n').Append(e.Key).Append(" = ").Append(Text(e.Boxed)).Append('\n');
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// Lines go only to the console here, while BepInEx hands them to its log listeners, such
        /// as its console and log file.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
        static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>Finds the [BepInPlugin] classes in the folder's DLLs that reference BepInEx, and adds
        /// each to the manager object, its dependencies first.</summary>
        public static void LoadPlugins(string folder, GameObject manager)
        {
            var found = new List<(BepInPlugin meta, Type type, string path)>();
            foreach (var path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                if (!ReferencesBepInEx(path)) continue;
                Assembly asm;
                try { asm = Assembly.Load(AssemblyName.GetAssemblyName(path)); }
                catch (FileNotFoundException) { asm = Assembly.LoadFrom(path); }
                foreach (var t in asm.GetTypes())
                    if (typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta)
                        found.Add((meta, t, path));
            }
            var pending = new List<(BepInPlugin meta, Type type, string path)>(found);
            while (pending.Count > 0)
            {
                // A dependency GUID that no found plug-in has counts as met here, so the plug-in
                // still loads; BepInEx skips a plug-in whose hard dependency is missing.
                var ready = pending.First(p => p.type.GetCustomAttributes<BepInDependency>()
                    .All(d => !pending.Any(f => f.meta.GUID == d.DependencyGUID)));
                pending.Remove(ready);
                Log.LogInfo($"Loading [{ready.meta.Name} {ready.meta.Version}]");
                PluginInfos[ready.meta.GUID] = new PluginInfo { Location = ready.path };
                manager.AddComponent(ready.type);
            }
        }

        static bool ReferencesBepInEx(string path)
        {
            try
            {
                using var pe = new PEReader(File.OpenRead(path));
                if (!pe.HasMetadata) return false;
                var md = pe.GetMetadataReader();
                return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "BepInEx");
            }
            catch (BadImageFormatException) { return false; }
        }
    }
}
