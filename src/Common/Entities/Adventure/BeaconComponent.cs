/*
 * Lets a beacon map entity supply teleport destinations for a teleport component on the same
 * entity: the positions of other beacons a team may travel to. LateInitialize registers the
 * component as that teleport component's provider. GetTargetPositions then filters owned beacons
 * by team, by a co-op config flag, and by each beacon's own teleport setting. The server and AI
 * variants add no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class BeaconComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new BeaconComponentOverridableData();
        }

        public override Type AIComponentType => typeof(AiBeaconComponent);
        public override Type ServerComponentType => typeof(ServerBeaconComponent);
        public override Type ClientComponentType => typeof(ClientBeaconComponent);

        public override int Priority => 2;
    }

    [Serializable]
    public class BeaconComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/BeaconComponentOverridableData/AllowTeleportation")]
        public bool AllowTeleportation = true;
    }

    public abstract class CommonBeaconComponent : AbstractAdventureMapEntityComponent<BeaconComponentOverridableData,
        EmptyMapEntityComponentStaticData, IBeaconComponent>, IBeaconComponent, ITeleportComponentProvider
    {
        /// <summary>
        /// This id and any negative team id receive no targets.
        /// </summary>
        private const int NeutralTeamId = 8;

        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IGameConfig _gameConfig;

        public override void LateInitialize()
        {
            // Registers only when the entity also has a teleport component; otherwise the
            // positions are offered to nothing.
            if (Entity.TryGetComponent<ITeleportComponent>(out var teleportComponent))
                teleportComponent.SetProvider(this);
            base.LateInitialize();
        }

        public Vector2Int[] GetTargetPositions(int teamId)
        {
            if (teamId == NeutralTeamId || teamId < 0)
                return Array.Empty<Vector2Int>();

            // A beacon with teleportation disabled offers no destinations, even to its owner.
            if (!AllowTeleportation)
                return Array.Empty<Vector2Int>();

            var ownedBeaconsExceptThisOne = new List<IMapEntity>();

            // When this config flag is on, beacons owned by every team in the requesting team's
            // partnership are gathered; otherwise only the team's own beacons are.
            if (_gameConfig.GetValue<bool>("co-op.allowUsingAlliedBeacons"))
            {
                var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(teamId);
                foreach (var partnerTeamId in partnership.TeamsInPartnership)
                {
                    // Excludes this entity and any beacon whose AllowTeleportation is false. An
                    // entity without a beacon component passes the filter.
                    ownedBeaconsExceptThisOne.AddRange(_adventureFacade.MapEntities
                        .GetAllOwnedEntitiesWithComponent<IBeaconComponent>(partnerTeamId)
                        .Where(x => x.Id != Entity.Id && (!x.TryGetComponent<IBeaconComponent>(out var beacon) ||
                                                         beacon.AllowTeleportation)));
                }
            }
            else
            {
                ownedBeaconsExceptThisOne.AddRange(_adventureFacade.MapEntities
                    .GetAllOwnedEntitiesWithComponent<IBeaconComponent>(teamId)
                    .Where(x => x.Id != Entity.Id && (!x.TryGetComponent<IBeaconComponent>(out var beacon) ||
                                                     beacon.AllowTeleportation)));
            }

            return ownedBeaconsExceptThisOne.Select(x => x.Position).ToArray();
        }

        /// <summary>
        /// Falls back to false when there is no overridable data, even though the field's own
        /// default is true.
        /// </summary>
        public bool AllowTeleportation => OverridableData?.AllowTeleportation ?? false;
    }

    public class ClientBeaconComponent : CommonBeaconComponent, IClientMapEntityComponent
    {
    }

    public class ServerBeaconComponent : CommonBeaconComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class AiBeaconComponent : CommonBeaconComponent, IAIMapEntityComponent
    {
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            return Enumerable.Empty<IAiAction>();
        }
    }
}
