using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SybilMod.Tests
{
    // Starts the game as the host does: a new game, the loader loading SybilMod.dll from a
    // folder, then the content load. Keeps what the plug-ins log.
    public sealed class Host : ILogListener, IDisposable
    {
        public readonly List<LogEventArgs> log = new List<LogEventArgs>();

        public static string BuildFolder => AppContext.BaseDirectory;

        public Host(string folder = null)
        {
            Engine.Reset();
            BepInEx.Logging.Logger.Listeners.Add(this);
            Chainloader.LoadPlugins(Path.Combine(folder ?? BuildFolder, "SybilMod.dll"));
            ContentManager.LoadContent();
        }

        public IEnumerable<LogEventArgs> Errors => log.Where(e => e.Level <= LogLevel.Error);

        // A folder with the mod and its sound bank, and the given bundle text, if any.
        public static string Folder(string bundleText)
        {
            string folder = Directory.CreateTempSubdirectory("sybil").FullName;
            foreach (string file in new[] { "SybilMod.dll", "SybilBank.bnk" })
            {
                File.Copy(Path.Combine(BuildFolder, file), Path.Combine(folder, file));
            }
            if (bundleText != null)
            {
                File.WriteAllText(Path.Combine(folder, "sybil"), bundleText);
            }
            return folder;
        }

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            log.Add(eventArgs);
        }

        public void Dispose()
        {
            BepInEx.Logging.Logger.Listeners.Remove(this);
        }
    }
}
