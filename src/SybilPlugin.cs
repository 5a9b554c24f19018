/*
 * BepInEx entry point. It requires R2API's stat recalculation module and tells multiplayer that
 * every player needs the same mod version. Awake sets the logger up first so that later steps can
 * log, then initializes language and sound banks, then builds the survivor, and finally builds the
 * content packs.
 */
using System.Security;
using System.Security.Permissions;
using BepInEx;

using R2API.Utils;
using SybilMod.Modules;
using SybilMod.Survivors.Sybil;

[module: UnverifiableCode]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, SkipVerification = true)]
namespace SybilMod
{
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class SybilPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.teltelix.SybilMod";
        public const string MODNAME = "SybilMod";
        public const string MODVERSION = "0.2.1";

        public const string DEVELOPER_PREFIX = "TELTELIX";

        /// <summary>
        /// Set in Awake and left null before it runs.
        /// </summary>
        public static SybilPlugin instance;

        private void Awake()
        {
            instance = this;

            Log.Init(Logger);
            Language.Init();
            SoundBanks.Init();
            new SybilSurvivor().Initialize();
            new ContentPacks().Initialize();
        }
    }
}
