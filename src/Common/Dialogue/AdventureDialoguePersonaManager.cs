/*
 * Works out who is speaking in an adventure-map dialogue line and returns that speaker as a
 * PersonaInformationPayload. GetDynamicPersonaInformation switches on the entry's persona type and
 * hands off to the commander, story-actor, troop and wielder builders. The nearest-commander
 * searches choose which commander to use when the persona type asks for one. Each builder reads
 * live commanders, teams and map entities from the facade and converts a map tile to a world
 * position. Every result is an already-completed Async.
 */
using System.Linq;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using Fennelia.Cartography;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Dialogue
{
    public class AdventureDialoguePersonaManager : AbstractDialoguePersonaManager
    {
        /// <summary>
        /// Live source of commanders, teams, map entities and story actors; nothing read from it is
        /// cached between calls.
        /// </summary>
        private readonly IClientAdventureFacade _facade;
        /// <summary>
        /// Converts Int2 tile coordinates into the world-space positions stored in each payload.
        /// </summary>
        private readonly ICartographyConverter _converter;

        private Color _color = new Color(240f / 255f, 130 / 255f, 8f / 255f, 255f / 255f);

        public AdventureDialoguePersonaManager(
            IDialoguePersonaManifest manifest,
            IWielderLookup wielderLookup,
            ITroopLookup troopLookup,
            IMapEntityManifest mapEntityManifest,
            ILocalizationHandler localizationHandler,
            IClientAdventureFacade facade,
            ICartographyConverter converter)
            : base(manifest, wielderLookup, troopLookup, mapEntityManifest, localizationHandler)
        {
            _facade = facade;
            _converter = converter;
        }

        /// <summary>
        /// Cases that find no subject, such as no hostile, story actor or nearest commander, break
        /// out of the switch, as does any persona type not listed. They all fall through to the
        /// team-only payload at the end.
        /// </summary>
        protected override Async<PersonaInformationPayload> GetDynamicPersonaInformation(DialogueInteractionPayload payload,
            DialogueDefinitionEntry dialogueEntry)
        {
            switch (dialogueEntry.Person)
            {
                // GetNearestHostile returns null when no commander passes its filters.
                case PersonaTypes.HostileCommanderPortrait:
                    //find the nearest hostile commander
                    var hostileCommander = GetNearestHostile(payload.InteractingCommanderId);

                    if (hostileCommander != null)
                    {
                        return GetFromCommander(hostileCommander);
                    }
                    break;

                case PersonaTypes.TriggerNamePortrait:
                    var storyActor = _facade.GetNearestStoryActor(payload.InteractingCommanderId, true);
                    if (storyActor != null)
                    {
                        return GetFromStoryActor(storyActor);
                    }
                    break;

                // This case always resolves, with no null check, because the payload's own
                // commander id is looked up directly.
                case PersonaTypes.InteractingCommanderPortrait:
                        return GetFromCommander(payload.InteractingCommanderId);
                case PersonaTypes.NearestNeutralCommander:
                    var nearestCommander = GetNearestCommander(payload.InteractingCommanderId);

                    if (nearestCommander != null) return GetFromCommander(nearestCommander);
                    break;
                // Troop and wielder personas take their name and team from the dialogue entry but
                // their position from the interacting commander.
                case PersonaTypes.TroopPortrait:
                    return GetFromTroop(payload.InteractingCommanderId, dialogueEntry.TroopReference, dialogueEntry.Team);
                case PersonaTypes.WielderPortrait:
                    return GetFromWielder(payload.InteractingCommanderId, dialogueEntry.WielderReference, dialogueEntry.Team);
            }
            
            // Fallback payload with no name or portrait, only the entry team's colours. If the
            // team id resolves to no team, the neutral team's colours are used, and
            // Vector3.negativeInfinity is passed as the world position.
            var teamId = dialogueEntry.Team.GetTeamId();
            var team = _facade.Teams.Get(teamId) ?? _facade.Teams.GetNeutralTeam();
            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(null, null, team.Colors.Primary, team.Color, Vector3.negativeInfinity));
        }

        private Async<PersonaInformationPayload> GetFromTroop(int interactingCommanderId, TroopReference troopReference, StartingTeamType dialogueEntryTeam)
        {
            // The name key is passed both as the key and as the second argument to TryGetText.
            var definition = _troopLookup.GetDefinition(troopReference);
            var trooopName = _localizationHandler.TryGetText(definition.NameKey, definition.NameKey);
            var portraitLoader = new DynamicPortraitLoader(_troopLookup, troopReference);
            var teamId = dialogueEntryTeam.GetTeamId();
            var team = _facade.Teams.Get(teamId) ?? _facade.Teams.GetNeutralTeam();
            var commanderColor = team.Colors.Primary;
            var colorIndex = team.Color;
            // The position is the interacting commander's tile, converted to world space like
            // every other persona.
            var commanderPosition = _facade.Commanders.Get(interactingCommanderId).Position;
            var worldPosition = _converter.PointToWorld(commanderPosition.ToInt2());
            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(trooopName, portraitLoader, commanderColor, colorIndex, worldPosition));
        }

        private Async<PersonaInformationPayload> GetFromWielder(int interactingCommanderId, CommanderReference wielderReference, StartingTeamType dialogueEntryTeam)
        {
            // Follows the same steps as GetFromTroop, but reads the definition and the portrait
            // from the wielder lookup.
            var definition = _wielderLookup.Get(wielderReference);
            var trooopName = _localizationHandler.TryGetText(definition.NameKey, definition.NameKey);
            var portraitLoader = new DynamicPortraitLoader(_wielderLookup, wielderReference);
            var teamId = dialogueEntryTeam.GetTeamId();
            var team = _facade.Teams.Get(teamId) ?? _facade.Teams.GetNeutralTeam();
            var commanderColor = team.Colors.Primary;
            var colorIndex = team.Color;
            var commanderPosition = _facade.Commanders.Get(interactingCommanderId).Position;
            var worldPosition = _converter.PointToWorld(commanderPosition.ToInt2());
            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(trooopName, portraitLoader, commanderColor, colorIndex, worldPosition));
        }

        private Async<PersonaInformationPayload> GetFromCommander(int commanderId)
        {
            return GetFromCommander(_facade.Commanders.Get(commanderId));
        }

        private Async<PersonaInformationPayload> GetFromCommander(ICommanderState commander)
        {
            // A commander stored in a building is placed at the building's tile; if that building
            // id resolves to no entity, the commander's own Position is used.
            var commanderPosition = commander.IsStoredInBuilding()
                ? _facade.MapEntities.Get(commander.StoredBuildingId)?.Position ?? commander.Position
                : commander.Position;
            // The name, portrait loader and both colours are looked up by the commander's id and
            // its current team id.
            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(
                _facade.Commanders.GetName(commander.Id),
                _facade.Commanders.GetPortraitLoader(commander.Id),
                _facade.Teams.Get(commander.TeamId).Colors.Primary,
                _facade.Teams.Get(commander.TeamId).Color,
                _converter.PointToWorld(commanderPosition.ToInt2())));
        }

        /// <summary>
        /// Candidates are filtered on GetIsEmpty() being true, unlike GetNearestCommander, which
        /// requires it to be false, and must be outside the commander's partnership. Distance is
        /// straight-line in tile units; ties keep the first commander in All order. Returns null
        /// when no candidate exists.
        /// </summary>
        private ICommanderState GetNearestHostile(int commanderId)
        {
            var commander = _facade.Commanders.Get(commanderId);
            var commanderPosition = commander.Position;
            // Candidates are ranked by their own Position, whereas GetNearestCommander measures to
            // a storing building's tile.
            return _facade.Commanders.All.Where(x => x.IsAlive && x.GetIsEmpty() && x.Id != commanderId && !_facade.Teams.IsInPartnership(commander.TeamId, x.TeamId)).OrderBy(x => Vector2Int.Distance(commanderPosition, x.Position)).FirstOrDefault();
        }

        private Async<PersonaInformationPayload> GetFromStoryActor(IMapEntity mapEntity)
        {
            var component = mapEntity.GetComponent<IStoryActorComponent>();
            var nameKey = component.GetNameKey();
            var trooopName = _localizationHandler.TryGetText(nameKey, nameKey);
            var portraitLoader = component.GetPortraitLoader();
            var teamId = component.Team.GetTeamId();
            // A negative team id on the component is replaced by the neutral team id before the
            // team lookup.
            if (teamId < 0)
            {
                teamId = _facade.Teams.GetNeutralTeamId;
            }
            var team = _facade.Teams.Get(teamId);
            var commanderColor = team.Colors.Primary;
            var colorIndex = team.Color;

            var commanderPosition = mapEntity.Position;
            var worldPosition = _converter.PointToWorld(commanderPosition.ToInt2());

            return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(trooopName, portraitLoader, commanderColor, colorIndex, worldPosition));
        }

        /// <summary>
        /// Runs four searches in order and returns the first hit: hostile within 8 tiles, friendly
        /// within 8, hostile at any range, then friendly at any range. Example: with a hostile 10
        /// tiles away and a friendly 5 away, the first pass finds nothing within 8 and the second
        /// returns the friendly. With no friendly at all, the third pass returns the hostile.
        /// </summary>
        private ICommanderState GetNearestCommander(int commanderId)
        {
            // Inclusive distance limit, in tile units, used by the first two passes.
            int maxDistance = 8;

            var commander = _facade.Commanders.Get(commanderId);

            // First pass: Try hostile within maxDistance
            var nearest = GetNearestCommander(commander, friendly: false, minDistanceAllowed: maxDistance);
            if (nearest != null)
                return nearest;

            // Second pass: Try friendly within maxDistance
            nearest = GetNearestCommander(commander, friendly: true, minDistanceAllowed: maxDistance);
            if (nearest != null)
                return nearest;

            // Third pass: Try hostile with no distance limit
            nearest = GetNearestCommander(commander, friendly: false);
            if (nearest != null)
                return nearest;

            // Final fallback: Try friendly with no distance limit
            return GetNearestCommander(commander, friendly: true);
        }

        /// <summary>
        /// Scans the facade's commanders and keeps those that are alive, have GetIsEmpty false, are
        /// not the searcher, and whose partnership with the searcher equals friendly. Distance runs
        /// from the searcher's own Position to the candidate's tile, or to its storing building's
        /// tile. With the default float.MaxValue limit, distance excludes no one.
        /// </summary>
        private ICommanderState GetNearestCommander(ICommanderState commander, bool friendly, float minDistanceAllowed = float.MaxValue)
        {
            var allFriendly = _facade.Commanders.All
                .Where(x => x.IsAlive && !x.GetIsEmpty() && x.Id != commander.Id && _facade.Teams.IsInPartnership(commander.TeamId, x.TeamId) == friendly);

            var minDistance = float.MaxValue;
            ICommanderState nearestCommander = null;
            foreach (var friend in allFriendly)
            {
                var combatantPosition = friend.IsStoredInBuilding()
                    ? _facade.MapEntities.Get(friend.StoredBuildingId)?.Position ?? friend.Position
                    : friend.Position;
                var distance = Vector2Int.Distance(commander.Position, combatantPosition);
                // Strict less-than keeps the earliest commander in All order when distances tie.
                // The limit check is inclusive: a commander exactly 8 tiles away passes, while one
                // at (6,6) from the searcher, about 8.49 away, fails.
                if (distance < minDistance && distance <= minDistanceAllowed)
                {
                    minDistance = distance;
                    nearestCommander = friend;
                }
            }

            // Null when no candidate passed both checks.
            return nearestCommander;
        }
    }
}
