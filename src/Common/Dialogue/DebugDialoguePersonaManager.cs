/*
 * Returns fixed persona payloads without reading any game state. The hostile and
 * interacting-commander personas take their names from Settings, and every other persona gets an
 * unnamed payload with a white colour and the purple colour index. No portrait loader is set and
 * every position is Vector3.negativeInfinity.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Dialogue
{
    public class DebugDialoguePersonaManager : AbstractDialoguePersonaManager
    {
        private Settings _settings;

        public DebugDialoguePersonaManager(Settings settings, IWielderLookup wielderLookup, ITroopLookup troopLookup, IMapEntityManifest mapEntityManifest, IDialoguePersonaManifest manifest, ILocalizationHandler localizationHandler)
            : base(manifest, wielderLookup, troopLookup, mapEntityManifest, localizationHandler)
        {
            _settings = settings;
        }

        protected override Async<PersonaInformationPayload> GetDynamicPersonaInformation(DialogueInteractionPayload payload,
            DialogueDefinitionEntry dialogueEntry)
        {

            switch (dialogueEntry.Person)
            {
                case PersonaTypes.HostileCommanderPortrait:
                        // The RGB components are given as fractions of 255, paired with the
                        // neutral team colour index.
                        return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(_settings.NearestHostileName, null, new Color(240f / 255f, 130 / 255f, 8f / 255f, 255f / 255f), TeamColor.Neutral.GetTeamColorIndex(), Vector3.negativeInfinity));
                case PersonaTypes.InteractingCommanderPortrait:
                    return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(_settings.YourCommanderName, null, Color.blue, TeamColor.Blue.GetTeamColorIndex(), Vector3.negativeInfinity));
            }

            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(null, null, Color.white, TeamColor.Purple.GetTeamColorIndex(), Vector3.negativeInfinity));
        }

        /// <summary>
        /// Serializable holder for the display names that GetDynamicPersonaInformation reads.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public string YourCommanderName = "Cecilia Stoutheart";
            public Sprite YourCommanderPortrait;

            public string NearestHostileName = "A band of rebels";

            public Sprite NearestHostilePortrait;
        }
    }
}
