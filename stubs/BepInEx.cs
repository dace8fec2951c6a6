// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class with its
// logger, and a loader that starts plug-ins the way BepInEx does (create, then OnEnable).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogError(object data) => Log("Error", data);
        public void LogMessage(object data) => Log("Message", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Creates every [BepInPlugin] class of the assembly and calls its OnEnable, as Unity does.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.GetCustomAttribute<BepInPlugin>() == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                var plugin = (BaseUnityPlugin)Activator.CreateInstance(type, true);
                type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
                plugins.Add(plugin);
            }
            return plugins;
        }
    }
}
