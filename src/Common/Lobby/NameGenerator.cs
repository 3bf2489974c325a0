using System.Collections.Generic;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Lobby
{
    /// <summary>
    /// Picks the name of a lobby team that becomes computer controlled. The name differs from
    /// every name already in use, so two computer teams never share one.
    /// </summary>
    public static class NameGenerator
    {
        /// <summary>
        /// Localized names offered first, in order: Lobby/AiNames/0, Lobby/AiNames/1 … up to the
        /// first index without a text.
        /// </summary>
        private const string NameKeyFormat = "Lobby/AiNames/{0}";

        /// <summary>
        /// Text of a numbered name, with {0} for the number; used once the named ones are taken.
        /// </summary>
        private const string NumberedNameKey = "Lobby/AiNames/Numbered";
        private const string NumberedNameFallback = "AI {0}";

        public static string GetPlayerName(ILocalizationHandler localization, ICollection<string> usedNames)
        {
            for (int i = 0; ; i++)
            {
                string key = string.Format(NameKeyFormat, i);
                if (!localization.HasKey(key))
                {
                    break;
                }

                string name = localization.GetText(key);
                if (!string.IsNullOrEmpty(name) && !usedNames.Contains(name))
                {
                    return name;
                }
            }

            for (int number = 1; ; number++)
            {
                string name = localization.HasKey(NumberedNameKey)
                    ? localization.GetText(NumberedNameKey, number)
                    : string.Format(NumberedNameFallback, number);
                if (!usedNames.Contains(name))
                {
                    return name;
                }
            }
        }
    }
}
