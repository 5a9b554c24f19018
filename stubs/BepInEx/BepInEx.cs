// Stand-in for the mod loader: plug-in attributes, the plug-in base class with its logger, and
// the chain loader that creates each plug-in of an assembly on a game object, refusing one whose
// hard dependency is not loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Info = Bootstrap.Chainloader.PluginInfos[metadata.GUID];
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");
        private static GameObject manager;

        static Chainloader()
        {
            Engine.onReset += () => PluginInfos.Clear();
        }

        // Loads each plug-in assembly as the game starts, after the loader's own helper plug-ins.
        // Each load reads the file anew, so each start has the plug-in's own fresh statics.
        public static List<BaseUnityPlugin> LoadPlugins(params string[] assemblyPaths)
        {
            if (!manager)
            {
                manager = new GameObject("BepInEx_Manager");
            }
            List<BaseUnityPlugin> loaded = new List<BaseUnityPlugin>();
            Load(typeof(Chainloader).Assembly, typeof(Chainloader).Assembly.Location, loaded);
            foreach (string path in assemblyPaths)
            {
                Load(Assembly.Load(File.ReadAllBytes(path)), Path.GetFullPath(path), loaded);
            }
            return loaded;
        }

        private static void Load(Assembly assembly, string location, List<BaseUnityPlugin> loaded)
        {
            foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin)) && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (PluginInfos.ContainsKey(metadata.GUID))
                {
                    continue;
                }
                string missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID)
                    .FirstOrDefault();
                if (missing != null)
                {
                    log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has missing dependencies: {missing}");
                    continue;
                }
                PluginInfo info = new PluginInfo { Metadata = metadata, Location = location };
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
                loaded.Add(info.Instance);
            }
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// In BepInEx, LogLevel is a Flags enum that also has None and All. This stub has neither value
    /// and no Flags attribute.
    /// </summary>
    public enum LogLevel
    {
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }

        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public override string ToString()
        {
            return $"[{Level,-7}:{Source.SourceName,10}] {Data}";
        }
    }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    // Every log source writes to these; the console listener is there from the start.
    public static class Logger
    {
        public static readonly List<ILogListener> Listeners = new List<ILogListener> { new ConsoleLogListener() };
    }

    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            Console.WriteLine(eventArgs);
        }
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            foreach (ILogListener listener in Logger.Listeners.ToList())
            {
                listener.LogEvent(this, new LogEventArgs(data, level, this));
            }
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
