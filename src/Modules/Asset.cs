using System.IO;
using RoR2;
using UnityEngine;

namespace SybilMod.Modules
{
    public static class Asset
    {
        /// <summary>
        /// Loads the bundle of that name from beside SybilMod.dll. Returns null when there is no
        /// such file.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string path = Path.Combine(Path.GetDirectoryName(SybilPlugin.instance.Info.Location), bundleName);
            return AssetBundle.LoadFromFile(path);
        }

        // For example, "Standard" loads the game's StandardCrosshair.
        public static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }
    }
}
