/*
 * Entry plugin that loads the survivor mod on startup, requiring the stat recalculation API and
 * the same mod version on every networked player.
 */
using BepInEx;
using R2API.Utils;
using RoR2;
using SybilMod.Modules;
using UnityEngine;

namespace SybilMod
{
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class SybilPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.teltelix.SybilMod";
        public const string MODNAME = "SybilMod";
        public const string MODVERSION = "0.1.2";

        public const string DEVELOPER_PREFIX = "TELTELIX";

        public static SybilPlugin instance;

        void Awake()
        {
            // Set first so that code run during the calls below can reach the plugin through the
            // static field.
            instance = this;

            Log.Init(Logger);
            Modules.Language.Init();
            SoundBanks.Init();
            new Survivors.Sybil.SybilSurvivor().Initialize();
            // Runs last, after the survivor has added its content.
            new ContentPacks().Initialize();
        }
    }
}
