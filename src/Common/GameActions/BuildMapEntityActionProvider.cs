/*
 * Serialized asset that maps each faction to a list of buildable blueprints and turns them into
 * build-site actions. GetMapEntityActions builds actions for one map entity and takes the faction
 * from that entity's owner. GetAllForTeam builds the same list for a team, with no target entity.
 * Both pick the faction's entry and skip blueprints that are unavailable under the game config and
 * debug content profile, or banned for the team. They create a BuildOnBuildSiteAction for each
 * remaining blueprint and let the container inject it before returning the array.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    [CreateAssetMenu(fileName = "BuildMapEntityDefinition",
        menuName = "Commanders/GameActions/MapEntities/Build On Build Site")]
    public class BuildMapEntityActionProvider : AbstractActionProvider
    {
        /// <summary>
        /// Each entry describes one faction. FactionId is compared with the owner's faction id or
        /// the team's FactionIndex, and it defaults to 1.
        /// </summary>
        [System.Serializable]
        public class AvailableBuildings
        {
            public int FactionId = 1;
            public List<AvailableMapEntities> AvailableMapEntities = new();
        }

        [SerializeField] private List<AvailableBuildings> _availableBuildings = new();

        /// <summary>
        /// This is a struct, so reading it from the list gives a copy, and edits to that copy do
        /// not change the list.
        /// </summary>
        [System.Serializable]
        public struct AvailableMapEntities
        {
            public MapEntityBlueprint MapEntityBlueprint;
            /// <summary>
            /// Passed unchanged to the built action as its HUD slot.
            /// </summary>
            public int ActionHUDIndex;
        }
        /// <summary>
        /// Every build action this asset creates shares this one sound key.
        /// </summary>
        [SerializeField] private string _buildSoundKey;

        public List<AvailableBuildings> All => _availableBuildings;

        public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity)
        {
            // An entity that is still under construction offers no build options, so the faction
            // lookup is not even made.
            if (mapEntity.GetIsConstructing())
            {
                return Array.Empty<IGameAction>();
            }

            var _gameFacade = container.Resolve<Gamestate.ICommonAdventureFacade>();

            // Gets the faction of the map entity
            var factionId = _gameFacade.MapEntities.GetOwningFactionId(mapEntity.Id);
            // A faction id of -1 stops here and returns no actions.
            if (factionId == -1)
            {
                return Array.Empty<IGameAction>();
            }

            // Check what available buildings we have for that faction
            var availableBuilding = _availableBuildings
                .SingleOrDefault(x => x.FactionId == factionId);

            // SingleOrDefault gives null when no entry matches and throws if two entries share a
            // FactionId, so each faction may appear at most once in the list.
            if (availableBuilding == null)
            {
                return Array.Empty<IGameAction>();
            }

            var settings = container.Resolve<IClientSettings>();
            var gameActions = new List<IGameAction>();
            // Bans are checked against the owning team, not against the faction.
            var teamId = _gameFacade.MapEntities.GetOwningTeamId(mapEntity.Id);
            var config = container.Resolve<Fennelia.GameConfig.IGameConfig>();

            for (int i = 0; i < availableBuilding.AvailableMapEntities.Count; i++)
            {
                var availableMapEntity = availableBuilding.AvailableMapEntities[i];

                // Filtered blueprints leave a gap, and the HUD index of the others is kept. For
                // example, entries with indexes 0, 1 and 2 where 1 is banned give actions at 0 and
                // 2.
                if (!availableMapEntity.MapEntityBlueprint.IsAvailable(config, settings.Debug.ContentProfile))
                {
                    continue;
                }
                if (_gameFacade.Teams.IsBanned(teamId, availableMapEntity.MapEntityBlueprint))
                {
                    continue;
                }

                var action = new BuildOnBuildSiteAction(
                    mapEntity.Id,
                    availableMapEntity.MapEntityBlueprint.Id,
                    availableMapEntity.MapEntityBlueprint.Portrait,
                    availableMapEntity.MapEntityBlueprint.PortraitPivot,
                    _buildSoundKey,
                    availableMapEntity.ActionHUDIndex);

                // Injection happens after construction, so the action's injected members are unset
                // until this call, and the action is only added to the result afterwards.
                container.Inject(action);
                gameActions.Add(action);
            }

            return gameActions.ToArray();
        }

        /// <summary>
        /// Uses the same filtering as GetMapEntityActions, but takes the faction from the team.
        /// There is no construction check and no owner lookup, and every action gets -1 as its
        /// target.
        /// </summary>
        public IEnumerable<IGameAction> GetAllForTeam(DiContainer container, int teamId)
        {
            var _gameFacade = container.Resolve<Gamestate.ICommonAdventureFacade>();

            var factionId = _gameFacade.Teams.Get(teamId).FactionIndex;

            // Check what available buildings we have for that faction
            var availableBuilding = _availableBuildings
                .SingleOrDefault(x => x.FactionId == factionId);

            if (availableBuilding == null)
            {
                return Array.Empty<IGameAction>();
            }

            var settings = container.Resolve<IClientSettings>();
            var gameActions = new List<IGameAction>();
            var config = container.Resolve<Fennelia.GameConfig.IGameConfig>();

            for (int i = 0; i < availableBuilding.AvailableMapEntities.Count; i++)
            {
                var availableMapEntity = availableBuilding.AvailableMapEntities[i];

                if (!availableMapEntity.MapEntityBlueprint.IsAvailable(config, settings.Debug.ContentProfile))
                {
                    continue;
                }
                if (_gameFacade.Teams.IsBanned(teamId, availableMapEntity.MapEntityBlueprint))
                {
                    continue;
                }

                var action = new BuildOnBuildSiteAction(
                    -1, // No target selected
                    availableMapEntity.MapEntityBlueprint.Id,
                    availableMapEntity.MapEntityBlueprint.Portrait,
                    availableMapEntity.MapEntityBlueprint.PortraitPivot,
                    _buildSoundKey,
                    availableMapEntity.ActionHUDIndex);

                // As above, the action is injected before it is returned.
                container.Inject(action);
                gameActions.Add(action);
            }

            return gameActions.ToArray();
        }
    }
}
