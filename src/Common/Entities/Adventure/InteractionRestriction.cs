/*
 * Decides whether a commander may interact with a map entity under one configured restriction,
 * using past interaction records, the current round, the commander's bacterias or its identity.
 * CanInteract turns that decision into a validation result, attaching the denial localization key
 * and sound only when the interaction is refused, optionally suffixed with the commander's faction
 * key. IsActive reports whether the restriction still has any effect, and ShowIfInterval drives
 * editor visibility of RoundInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class InteractionRestriction
    {
        [LevelEditorHide]
        public string SoundKey;

        [LevelEditorHide]
        [Tooltip("Append a /{FactionName} after all localization keys")]
        public bool FactionSpecificLocalization;

        [LevelEditor("LevelEditor/InteractionRestriction/Restriction", false)]
        public InteractionRestrictionType Restriction = InteractionRestrictionType.None;

        [LevelEditor("LevelEditor/InteractionRestriction/RoundInterval", false)]
        [LevelEditorShowIf(nameof(ShowIfInterval))]
        public int RoundInterval = 5;

        [LevelEditorHide]
        public string LocalizationKey = "MapEntities/UnknownDenial";

        [LevelEditor("LevelEditor/InteractionRestriction/BacteriaRestriction", false)]
        [LevelEditorShowIf("Restriction", InteractionRestrictionType.DoesNotOwnBacteria)]
        public BacteriaTypes BacteriaRestriction;

        [LevelEditor("LevelEditor/InteractionRestriction/Commander", false)]
        [LevelEditorShowIf("Restriction", InteractionRestrictionType.OnceOnlyForACommander)]
        public CommanderReference Commander;

        public MapEntityValidationResult CanInteract(int interactorId, ICommonAdventureFacade adventureFacade, List<InteractionStats> interactions, Type type, IFactionLookup factionLookup, string identifier = null)
        {
            // Starts false, so any restriction value not handled below refuses the interaction.
            var allow = false;
            // Looked up once and used by the bacteria and commander checks and by the faction
            // suffix.
            var commander = adventureFacade.Commanders.Get(interactorId);

            switch (Restriction)
            {
                case InteractionRestrictionType.None:
                    allow = true;
                    break;
                case InteractionRestrictionType.Once:
                    // The identifier, null by default, is passed through to each interaction
                    // history lookup.
                    allow = !interactions.DidAnythingInteract(identifier);
                    break;
                case InteractionRestrictionType.OncePerInterval:
                    // Blocks every commander if anything interacted within RoundInterval rounds of
                    // the current round, as the interval helper counts them.
                    allow = !interactions.DidAnythingInteractWithinInterval(adventureFacade.Teams.CurrentRound, RoundInterval, identifier);
                    break;
                case InteractionRestrictionType.OncePerCommander:
                    allow = !interactions.DidInteract(interactorId, identifier);
                    break;
                case InteractionRestrictionType.OncePerCommanderPerInterval:
                    allow = !interactions.DidInteractWithinInterval(interactorId, adventureFacade.Teams.CurrentRound, RoundInterval, identifier);
                    break;
                case InteractionRestrictionType.DoesNotOwnBacteria:
                    // True when the commander has no bacterias at all, since All over an empty
                    // sequence is true.
                    allow = commander.Bacterias.All(x => x.BacteriaType != BacteriaRestriction);
                    break;
                case InteractionRestrictionType.OnceOnlyForACommander:
                    // A commander other than the configured one is refused, because allow stays
                    // false.
                    if (commander.Reference == Commander)
                    {
                        allow = !interactions.DidInteract(interactorId, identifier);
                    }

                    break;
                case InteractionRestrictionType.Never:
                    allow = false;
                    break;
            }

            string localizationKey = null;
            string soundKey = null;
            if (!allow)
            {
                localizationKey = LocalizationKey;

                // Append faction key
                if (!string.IsNullOrEmpty(localizationKey) && FactionSpecificLocalization)
                {
                    // For example the default key becomes "MapEntities/UnknownDenial/" followed by
                    // the base faction name key of the commander's team faction.
                    localizationKey = $"{localizationKey}/{factionLookup.GetBaseFactionNameKey(commander.TeamFactionIndex)}";
                }

                soundKey = SoundKey;
            }

            // On Allow both keys stay null.
            var result = new MapEntityValidationResult
            {
                Result = allow ? MapEntityValidationResult.ResultType.Allow : MapEntityValidationResult.ResultType.Disallow,
                ComponentType = type,
                LocalizationKey = localizationKey,
                SoundKey = soundKey,
            };

            return result;
        }

        public bool IsActive(List<InteractionStats> interactions, string identifier = null)
        {
            // Any restriction other than None is always active; None counts as active only until
            // the first interaction with this identifier is recorded.
            return Restriction != InteractionRestrictionType.None || !interactions.DidAnythingInteract(identifier);
        }


        [Preserve]
        private bool ShowIfInterval()
        {
            // Used by the editor attribute on RoundInterval so that field shows only for the two
            // interval restrictions.
            return Restriction == InteractionRestrictionType.OncePerInterval ||
                   Restriction == InteractionRestrictionType.OncePerCommanderPerInterval;
        }
    }
}
