using System.Collections.Generic;

namespace SybilMod.Modules
{
    /// <summary>
    /// Holds the mod's text by token and hands all of it to the game's language whenever the game
    /// loads one.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void Init()
        {
            RoR2.Language.onCurrentLanguageChanged += OnCurrentLanguageChanged;
        }

        // A later Add with the same token replaces the text.
        public static void Add(string token, string text)
        {
            strings[token] = text;
        }

        private static void OnCurrentLanguageChanged()
        {
            foreach (KeyValuePair<string, string> pair in strings)
            {
                RoR2.Language.currentLanguage.SetStringByToken(pair.Key, pair.Value);
            }
        }
    }
}
