/*
 * Builds localized display text for commander definitions. TryGetCommanderText picks the most
 * specific override of a localization key and fills in wielder placeholders. The race-and-title
 * helpers choose a format string depending on whether a race and a level are available.
 * GetReference wraps the unique name.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest
{
    public static class CommanderDefinitionExtensions
    {
        public static string TryGetCommanderText(this ICommanderDefinition definition, string localizationKey,
            ILocalizationHandler localizationHandler)
        {
            string factionName = 
                new SongsOfConquest.Common.Gamestate.FactionReference(definition.FactionIndex).GetAsType().ToString();

            // Each lookup uses the previous result as its fallback, so later, more specific keys
            // win: with "X", "X/<race>" and "X/<unique name>" all defined the unique one is used,
            // and with none defined the key itself is returned.
            string result = localizationHandler.TryGetText(localizationKey, localizationKey);
            result = localizationHandler.TryGetText(localizationKey + "/" + factionName, result); // For faction exceptions
            result = localizationHandler.TryGetText(localizationKey + "/" + definition.Race, result); // For race exceptions
            result = localizationHandler.TryGetText(localizationKey + "/" + definition.UniqueName, result); // For unique exceptions

            // Placeholders are replaced after the override is chosen; each name part falls back to
            // its own key when untranslated.
            result = result.Replace("{wielder-name}", 
                localizationHandler.TryGetText(definition.NameKey, definition.NameKey));
            result = result.Replace("{wielder-short-name}", 
                localizationHandler.TryGetText(definition.ShortNameKey, definition.ShortNameKey));
            result = result.Replace("{wielder-title}", 
                localizationHandler.TryGetText(definition.TitleKey, definition.TitleKey));
            // The translated race is lower-cased; without a translation the raw race string is
            // used.
            result = result.Replace("{wielder-race}", 
                localizationHandler.TryGetText("Common/Race/" + definition.Race, definition.Race).ToLower());
            // The faction name is the faction type's name and is used as-is when no
            // "Factions/<name>/Name" text exists.
            result = result.Replace("{wielder-faction}", localizationHandler.TryGetText("Factions/" + factionName + "/Name", factionName));

            return result;
        }
        
        public static CommanderReference GetReference(this ICommanderDefinition definition)
        {
            return new CommanderReference(definition.UniqueName);
        }

        public static string GetRaceAndTitle(this ICommanderDefinition definition, ILocalizationHandler localizationHandler)
        {
            // Without a race only the title is shown, falling back to its key.
            if (string.IsNullOrEmpty(definition.Race))
            {
                return localizationHandler.TryGetText(definition.TitleKey, definition.TitleKey);
            }

            var race = localizationHandler.GetText("Common/Race/" + definition.Race);
            var title = localizationHandler.GetText(definition.TitleKey);
            // The anonymous object passes the translated race and title as properties named race
            // and title.
            return localizationHandler.GetText("Commanders/Tooltip/RaceAndTitleFormat", new { race, title });
        }

        public static string GetLevelRaceAndTitle(this ICommanderDefinition definition,
            ILocalizationHandler localizationHandler, int commanderLevel)
        {
            // Level text is built first; a level of 0 or empty text drops back to race and title
            // only.
            string level = localizationHandler.GetText("Common/Level", commanderLevel);
            if (commanderLevel == 0 || string.IsNullOrEmpty(level))
            {
                return GetRaceAndTitle(definition, localizationHandler);
            }
            
            if (string.IsNullOrEmpty(definition.Race))
            {
                var title = localizationHandler.TryGetText(definition.TitleKey, definition.TitleKey);
                // Level and title are shown when the definition has no race.
                return localizationHandler.GetText("Commanders/Tooltip/LevelAndTitleFormat", new { level, title });
            }

            string race = localizationHandler.GetText("Common/Race/" + definition.Race);
            string title1 = localizationHandler.GetText(definition.TitleKey);
            // title1 is passed under the property name title, the same name used by the other
            // formats.
            return localizationHandler.GetText("Commanders/Tooltip/LevelRaceAndTitleFormat", new { level, race, title = title1 });
        }
    }
}
