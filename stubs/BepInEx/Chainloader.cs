/*
 * Stand-in for the BepInEx plugin loader: the plugin attribute, the plugin base class with its
 * config file and log, and the chainloader, which loads every plugin class of the assemblies it is
 * given onto a game object kept across scenes and lists them in PluginInfos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
            Logger = new ManualLogSource(meta.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Host part: loads every plugin class of each assembly, in the order given.
        public static void Load(IEnumerable<string> assemblyPaths)
        {
            foreach (var path in assemblyPaths)
                foreach (var type in Assembly.LoadFrom(Path.GetFullPath(path)).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
                {
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null) continue;
                    var info = new PluginInfo { Metadata = meta };
                    PluginInfos[meta.GUID] = info;
                    var host = new GameObject(meta.Name);
                    UnityEngine.Object.DontDestroyOnLoad(host);
                    info.Instance = (BaseUnityPlugin)host.AddComponent(type);
                }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source,10}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source,10}] {data}");
    }
}
