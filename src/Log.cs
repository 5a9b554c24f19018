/*
 * Forwards each log call to one BepInEx ManualLogSource at the matching level. Init must run
 * before any other method, because every method uses the stored source without checking it.
 */
using BepInEx.Logging;

namespace SybilMod
{
    internal static class Log
    {
        internal static ManualLogSource _logSource;

        internal static void Init(ManualLogSource logSource)
        {
            _logSource = logSource;
        }

        internal static void Debug(object data)
        {
            _logSource.LogDebug(data);
        }

        internal static void Error(object data)
        {
            _logSource.LogError(data);
        }

        /// <summary>
        /// Logs at error level with a fixed message that names both the missing asset and the
        /// bundle it was looked up in.
        /// </summary>
        internal static void ErrorAssetBundle(string assetName, string bundleName)
        {
            Error($"Failed to load {assetName}: not found in asset bundle {bundleName}");
        }

        internal static void Fatal(object data)
        {
            _logSource.LogFatal(data);
        }

        internal static void Info(object data)
        {
            _logSource.LogInfo(data);
        }

        internal static void Message(object data)
        {
            _logSource.LogMessage(data);
        }

        internal static void Warning(object data)
        {
            _logSource.LogWarning(data);
        }
    }
}
