using System.IO;

namespace SybilMod.Modules
{
    public static class SoundBanks
    {
        public const string bankName = "SybilBank.bnk";

        /// <summary>
        /// Loads the mod's sound bank from beside SybilMod.dll, so the Play_Sybil_ events can be
        /// posted.
        /// </summary>
        public static void Init()
        {
            AkSoundEngine.AddBasePath(Path.GetDirectoryName(SybilPlugin.instance.Info.Location));

            AKRESULT result = AkSoundEngine.LoadBank(bankName, out _);
            if (result != AKRESULT.AK_Success)
            {
                Log.Error($"Failed to load sound bank {bankName}: {result}");
            }
        }
    }
}
