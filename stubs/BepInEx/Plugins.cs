// Stand-in for BepInEx's plugin loading (BepInEx, BepInEx.Bootstrap): the chainloader loads a
// plugin assembly, puts each [BepInPlugin] class on a new GameObject and lists it in PluginInfos.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is dropped. BepInEx's chainloader skips a plugin whose BepInProcess
        /// names do not include the running game, while this stub loads it in any host.
        /// </summary>
        public BepInProcess(string ProcessName) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>The BepInEx folder, chosen by the host.</summary>
        public static string BepInExRootPath { get; internal set; }
        public static string ConfigPath { get { return Path.Combine(BepInExRootPath, "config"); } }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos[metadata.GUID];
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Starts BepInEx in <paramref name="bepInExRoot"/> (the log file begins anew) and
        /// loads every plugin of the assembly at <paramref name="pluginPath"/>.</summary>
        public static void Start(string bepInExRoot, string pluginPath)
        {
            Paths.BepInExRootPath = bepInExRoot;
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(bepInExRoot, "LogOutput.log"), "");
            PluginInfos.Clear();

            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            Assembly assembly = Assembly.LoadFrom(pluginPath);
            foreach (Type type in assembly.GetTypes())
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                // No dependency attributes are read, unlike BepInEx, which orders plugins by their
                // declared dependencies before loading them.
                if (metadata == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                var info = new PluginInfo { Metadata = metadata };
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}
