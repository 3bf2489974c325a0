/*
 * Links town portal buildings into a network. In LateInitialize a building registers itself as the
 * provider for the teleport component on the same entity, so that component's TryGetTargets adds
 * the positions returned here. GetTargetPositions lists every other town portal building owned by
 * the asking team, or by any team in its partnership when the co-op config flag is on. Color
 * reflects the building's owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TownPortalBuildingComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TownPortalBuildingComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerTownPortalBuildingComponent);
        public override Type ClientComponentType => typeof(ClientTownPortalBuildingComponent);
        public override int Priority => 2;
    }

    [Serializable]
    public class TownPortalBuildingComponentOverridableData : IMapEntityComponentOverridableData
    {
    }

    public abstract class CommonTownPortalBuildingComponent : AbstractAdventureMapEntityComponent<TownPortalBuildingComponentOverridableData, EmptyMapEntityComponentStaticData, ITownPortalBuildingComponent>,
        ITownPortalBuildingComponent, ITeleportComponentProvider
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IGameConfig _gameConfig;

        /// <summary>
        /// Looks up the teleport component before the base call; if the entity has none, this
        /// building's positions are never offered.
        /// </summary>
        public override void LateInitialize()
        {
            if (Entity.TryGetComponent(out ITeleportComponent component))
            {
                component.SetProvider(this);
            }
            
            base.LateInitialize();
        }

        /// <summary>
        /// This building is excluded by entity id. When the co-op flag is on (it defaults to
        /// false), the buildings of each team in the partnership are added. Positions equal to
        /// (0,0) are filtered out later by TryGetTargets.
        /// </summary>
        public UnityEngine.Vector2Int[] GetTargetPositions(int teamId)
        {
            if (teamId == 8)
                return Array.Empty<UnityEngine.Vector2Int>();
            
            // Get all other town portal buildings that we own 
            var ownedTownPortalBuildingsExceptThisOne = new List<IMapEntity>();
            
            var allowCoOpTownPortal = _gameConfig.GetValue("co-op.allowUsingAlliedTownPortalBuilding", false);
            if (allowCoOpTownPortal)
            {
                var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(teamId);
                foreach(var partnerTeamId in partnership.TeamsInPartnership)
                {
                    ownedTownPortalBuildingsExceptThisOne.AddRange(_adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownPortalBuildingComponent>(partnerTeamId).Where(x => x.Id != Entity.Id));
                }
            }
            else
            {
                ownedTownPortalBuildingsExceptThisOne.AddRange(_adventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownPortalBuildingComponent>(teamId).Where(x => x.Id != Entity.Id));
            }

            // Those other town portal posiitions are also targets
            return ownedTownPortalBuildingsExceptThisOne.Select(x => x.Position).ToArray();
        }

        /// <summary>
        /// Falls back to Blue when Teams.Get finds no team for the owner id.
        /// </summary>
        public TeamColor Color
        {
            get
            {
                var ownerTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
                var ownerTeam = _adventureFacade.Teams.Get(ownerTeamId);
                return ownerTeam == null ? TeamColor.Blue : (TeamColor) ownerTeam.Color;
            }
        }
    }

    public class ClientTownPortalBuildingComponent : CommonTownPortalBuildingComponent, IClientMapEntityComponent
    {
    }

    public class ServerTownPortalBuildingComponent : CommonTownPortalBuildingComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
