// Stand-in for the loader's helper library: its stats plug-in (the dependency a survivor mod
// declares), prefab cloning, and the network compatibility attribute.
using System;
using BepInEx;
using UnityEngine;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api.recalculatestats", "R2API.RecalculateStats", "1.0.0")]
    public class RecalculateStatsPlugin : BaseUnityPlugin
    {
    }

    public static class PrefabAPI
    {
        // A copy of the whole hierarchy that stays a prefab: it never runs.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            return Cloner.Clone(g, nameToSet, null, true, out _);
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
        }
    }
}
