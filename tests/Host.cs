using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2;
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

        public CharacterBody sybil;

        // A run on a wide floor at height 0, with Sybil standing at the origin as the player.
        public Host Run()
        {
            Game.StartRun();
            Game.AddWorldBox(new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f));
            sybil = Game.SpawnBody("TeltelixSybilBody", new Vector3(0f, 0.91f, 0f), TeamIndex.Player, true);
            // No crits, so each hit deals its coefficient of her damage of 12.
            sybil.baseCrit = 0f;
            Engine.Step(0.1f);
            return this;
        }

        // A plain monster with 1000 health, standing on the floor at the point.
        public static CharacterBody Enemy(float x, float z)
        {
            return Game.SpawnBody("LemurianBody", new Vector3(x, 0.91f, z), TeamIndex.Monster, false);
        }

        // The damage of each hit on an enemy, in order.
        public static float[] Hits => GlobalEventManager.hits.Where(h => h.step == "OnHitEnemy").Select(h => h.damageInfo.damage).ToArray();

        public int Buff(string name) => sybil.GetBuffCount(Catalogs.FindBuffDef(name));

        public dynamic Movement => sybil.GetComponents<MonoBehaviour>().First(c => c.GetType().Name == "SybilMovement");

        public EntityStateMachine Machine(string name) => EntityStateMachine.FindByCustomName(sybil.gameObject, name);

        // A press of one step, then let go.
        public static void Tap(ref InputBankTest.ButtonState button)
        {
            button.PushState(true);
            Engine.Step();
            button.PushState(false);
        }

        public InputBankTest Input => sybil.inputBank;
        public CharacterMotor Motor => sybil.characterMotor;

        public static float Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).magnitude;

        public string[] Sounds => AkSoundEngine.posted.Select(p => p.eventName).ToArray();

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
