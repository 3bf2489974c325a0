/*
 * Extension helpers that answer gameplay questions about a map entity by checking which components
 * it carries. They cover its build size, level, pillage and siege state, whether troops can be
 * recruited from it, whether it can be hovered, and whether interaction removes it. Each helper
 * reads components through TryGetComponent, HasComponent or GetComponent and falls back to a fixed
 * default when the relevant component is absent. Helpers that need team ownership or a parent
 * entity resolve them through the adventure facade.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    public static class MapEntityExtensions
    {
        /// <summary>
        /// A building component takes precedence over a build-site component; null means the entity
        /// has neither.
        /// </summary>
        public static BuildSiteSize? GetSize(this IMapEntity entity)
        {
            if (entity.TryGetComponent<IIsBuildingComponent>(out var isBuildingOnMapComponent))
            {
                return isBuildingOnMapComponent.Size;
            }
            else if (entity.TryGetComponent<IIsBuildSiteComponent>(out var isBuildSiteOnMapComponent))
            {
                return isBuildSiteOnMapComponent.Size;
            }

            return null;
        }

        /// <summary>
        /// Starts from true and clears the flag when any component says the entity stays: a reward
        /// that leaves blocking, a choose-reward that does not destroy, a magic gate that is not a
        /// barrier, or any claimable, building, build site or teleport component. A null entity, or
        /// one with none of these, yields true.
        /// </summary>
        public static bool DestroysAfterInteraction(this IMapEntity mapEntity)
        {
            var destroyAfterInteraction = true;

            if (mapEntity != null && mapEntity.TryGetComponent<IRewardOnInteractComponent>(out var rewardOnInteract))
            {
                if (rewardOnInteract.InteractionEffect == InteractionEffect.LeaveBlocking)
                {
                    destroyAfterInteraction = false;
                }
            }

            if (mapEntity != null &&
                mapEntity.TryGetComponent<IChooseRewardOnInteractComponent>(out var chooseRewardOnInteract))
            {
                if (!chooseRewardOnInteract.DestroyOnInteract)
                {
                    destroyAfterInteraction = false;
                }
            }

            if (mapEntity != null && mapEntity.TryGetComponent<IMagicGateCommonComponent>(out var magicGateComponent))
            {
                if (!magicGateComponent.isBarrier)
                {
                    destroyAfterInteraction = false;
                }
            }

            if (mapEntity != null && (mapEntity.HasComponent<IClaimableComponent>() ||
                                      mapEntity.HasComponent<IIsBuildingComponent>() ||
                                      mapEntity.HasComponent<IIsBuildSiteComponent>() ||
                                      mapEntity.HasComponent<ITeleportComponent>()))
            {
                destroyAfterInteraction = false;
            }

            return destroyAfterInteraction;
        }

        /// <summary>
        /// False when there is no broken component; otherwise that component's IsBroken flag.
        /// </summary>
        public static bool IsBroken(this IMapEntity entity)
        {
            return entity.TryGetComponent<IIsBrokenComponent>(out var isBroken) && isBroken.IsBroken;
        }

        /// <summary>
        /// Ownership is checked first, so an entity owned by another team is never recruitable.
        /// Status defaults to Claimed, so an owned entity without a dwelling, or a dwelling without
        /// a claimable component, passes; only a dwelling whose claimable status is not Claimed is
        /// refused.
        /// </summary>
        public static bool CanRecruitFrom(this IMapEntity entity, ICommanderState commander,
            ICommonAdventureFacade adventureFacade)
        {
            if (adventureFacade.MapEntities.GetOwningTeamId(entity.Id) != commander.TeamId)
            {
                return false;
            }

            var status = MapEntityClaimState.Claimed;

            if (entity.HasComponent<ITroopDwellingComponent>() || entity.HasComponent<INeutralTroopDwellingComponent>())
            {
                if (entity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
                {
                    status = claimableComponent.Status;
                }
            }

            return status == MapEntityClaimState.Claimed;
        }

        public static bool GetIsUnderSiege(this IMapEntity entity, ICommonAdventureFacade adventureFacade)
        {
            if (entity == null)
            {
                return false;
            }

            entity.TryGetComponent<IIsChildComponent>(out var isChildOfOther);
            entity.TryGetComponent<IHasBuildSitesComponent>(out var hasBuildSites);

            if (isChildOfOther == null && hasBuildSites == null)
            {
                return false;
            }

            // An entity with build sites is its own parent; a child entity is resolved to its
            // parent through the facade. The entity is under siege when that parent's claimable
            // status is anything but Claimed. An entity with neither component, a missing parent,
            // or a parent without a claimable component all give false.
            var parent = hasBuildSites != null ? entity : adventureFacade.MapEntities.GetParentEntity(entity);
            if (parent == null)
            {
                return false;
            }

            parent.TryGetComponent<IClaimableComponent>(out var claimable);
            return claimable != null && claimable.Status != MapEntityClaimState.Claimed;
        }

        /// <summary>
        /// The building state is checked before the dwelling, so an entity with both is judged only
        /// by its building state.
        /// </summary>
        public static bool GetIsPillaged(this IMapEntity entity)
        {
            if (entity != null && entity.TryGetComponent<IIsBuildingComponent>(out var isbuilding))
            {
                return isbuilding.State == BuildingState.Pillaged;
            }
            else if (entity != null && entity.TryGetComponent<ITroopDwellingComponent>(out var troopdwelling))
            {
                return troopdwelling.IsPillaged;
            }

            return false;
        }

        /// <summary>
        /// Entities without a level component count as level 1.
        /// </summary>
        public static int GetLevel(this IMapEntity entity)
        {
            if (entity == null || !entity.HasComponent<ILevelComponent>())
            {
                return 1;
            }

            return entity.GetComponent<ILevelComponent>().Level;
        }

        public static BuildingState GetBuildingState(this IMapEntity entity)
        {
            if (entity == null || !entity.HasComponent<IIsBuildingComponent>())
            {
                return BuildingState.Normal;
            }

            return entity.GetComponent<IIsBuildingComponent>().State;
        }

        public static bool GetIsConstructing(this IMapEntity entity)
        {
            if (entity == null || !entity.HasComponent<IIsBuildSiteComponent>())
            {
                return false;
            }

            return entity.GetComponent<IIsBuildSiteComponent>().IsCurrentlyConstructing;
        }

        /// <summary>
        /// Empty when the entity is not a build site.
        /// </summary>
        public static AdventureMapEntities GetBuildingBeingConstructed(this IMapEntity entity)
        {
            if (entity == null || !entity.HasComponent<IIsBuildSiteComponent>())
            {
                return AdventureMapEntities.Empty;
            }

            return entity.GetComponent<IIsBuildSiteComponent>().EntityBeingConstructed;
        }

        public static bool TryGetAdventureMapEntity(this IMapEntity entity, out AdventureMapEntities type)
        {
            type = AdventureMapEntities.Empty;

            // The ushort blueprint id is widened to int before the IsDefined check; an id with no
            // named member returns false and leaves type as Empty.
            var isValid = Enum.IsDefined(typeof(AdventureMapEntities), Convert.ToInt32(entity.BlueprintId));
            if (isValid)
                type = (AdventureMapEntities)entity.BlueprintId;

            return isValid;
        }

        /// <summary>
        /// Same check as above, against the battle-map enum.
        /// </summary>
        public static bool TryGetBattleMapEntity(this IMapEntity entity, out BattleMapEntities type)
        {
            type = BattleMapEntities.Empty;

            var isValid = Enum.IsDefined(typeof(BattleMapEntities), Convert.ToInt32(entity.BlueprintId));
            if (isValid)
                type = (BattleMapEntities)entity.BlueprintId;

            return isValid;
        }

        /// <summary>
        /// Editor-only and other non-gameplay categories can never be hovered. Other entities must
        /// be visible, and if they have a story actor, that actor must report itself visible.
        /// </summary>
        public static bool CanHover(this IMapEntity entity)
        {
            switch (entity.Category)
            {
                case MapEntityCategory.Developer:
                case MapEntityCategory.Hidden:
                case MapEntityCategory.Trigger:
                case MapEntityCategory.Utility:
                case MapEntityCategory.Artistic:
                case MapEntityCategory.AI:
                    return false;
            }

            return entity.IsVisibleInGame &&
                   (!entity.TryGetComponent(out IStoryActorComponent storyActor) || storyActor.GetIsVisible());
        }

        /// <summary>
        /// Sources are tried in a fixed order and the first match wins. A pillaged entity returns
        /// nothing. A troop dwelling returns its entries with no ownership check. Next, a claimable
        /// entity owned by another team returns nothing. After that come the town pool and then the
        /// generic pool. Only entries of positive size in the team's faction are returned, filtered
        /// lazily.
        /// </summary>
        public static IEnumerable<TroopReference> GetRecruitableTroops(this IMapEntity entity, ITeamState team)
        {
            // If building used to have troopdwelling comp but was pillaged, it should not take new troops from the list
            if (entity.GetIsPillaged())
            {
                return Enumerable.Empty<TroopReference>();
            }

            if (entity.TryGetComponent(out ITroopDwellingComponent troopDwelling))
            {
                return troopDwelling.AllEntries.Where(e => e.Size > 0 && e.FactionIndex == team.FactionIndex);
            }

            if (entity.TryGetComponent(out IClaimableComponent claimableBuilding))
            {
                if (claimableBuilding.ClaimedTeamId != team.Id)
                {
                    return Enumerable.Empty<TroopReference>();
                }
            }
            
            if (entity.TryGetComponent(out ITownRecruitmentPoolComponent townbuilding))
            {
                return townbuilding.AllEntries.Where(e => e.Size > 0 && e.FactionIndex == team.FactionIndex);
            }

            if (entity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPool))
            {
                return recruitmentPool.AllEntries.Where(e => e.Size > 0 && e.FactionIndex == team.FactionIndex);
            }

            return Enumerable.Empty<TroopReference>();
        }

        /// <summary>
        /// The recruitment pool the entity sells troops from, whichever kind of pool it is; null
        /// when it sells none.
        /// </summary>
        public static IRecruitmentPoolComponent GetRecruitmentPoolType(this IMapEntity entity)
        {
            return entity.TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool) ? recruitmentPool : null;
        }
    }
}
