/*
 * Gathers, for each team id, what the building AI reacts to: towns and settlements the team
 * originally owned but does not hold now, originally owned buildings in the Pillaged state, and
 * the team's selected build plans. The three entity sequences are LINQ Where queries, which run
 * each time they are enumerated, so they show entity state at that moment and not at the time
 * Create ran. The plans are the live dictionary from AISelectedBuildPlans.All, so later SetPlan
 * calls show through the cached Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class BuildingDecisionInput : AbstractDecisionInputCache<int, BuildingDecisionInput.Data>
    {
        public class Data
        {
            public readonly IEnumerable<IMapEntity> TownsBeingAttacked;

            public readonly IEnumerable<IMapEntity> SettlementsBeingAttacked;

            public readonly IEnumerable<IMapEntity> BuildingsBeingPillaged;

            public readonly Dictionary<int, AISelectedBuildPlans.AiBuildPlanEntry> BuildPlans;

            public Data(IEnumerable<IMapEntity> townsBeingAttacked, IEnumerable<IMapEntity> settlementsBeingAttacked, IEnumerable<IMapEntity> buildingsBeingPillaged, Dictionary<int, AISelectedBuildPlans.AiBuildPlanEntry> buildPlanEntries)
            {
                TownsBeingAttacked = townsBeingAttacked;
                SettlementsBeingAttacked = settlementsBeingAttacked;
                BuildingsBeingPillaged = buildingsBeingPillaged;
                BuildPlans = buildPlanEntries;
            }
        }

        [Inject] private ICommonAdventureFacade _adventureFacade;

        public BuildingDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }


        protected override Data Create(int teamId)
        {
            var towns = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town);
            var settlements = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
            var buildings = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Building);

            // An entity counts as attacked when its claim belongs to another team, and also when
            // it has no claimable component at all.
            var attacked_towns = towns.Where(t => !IsClaimed(t, teamId));
            var attacked_settlements = settlements.Where(t => !IsClaimed(t, teamId));
            var pillaged = buildings.Where(b => b.GetBuildingState() == Entities.Adventure.BuildingState.Pillaged);

            var plans = _adventureFacade.Teams.Get(teamId).Ai.SelectedBuildPlans;


            return new Data(attacked_towns, attacked_settlements, pillaged, plans.All);
        }

        private bool IsClaimed(IMapEntity mapEntity, int teamId)
        {
            var claimable = mapEntity.GetComponent<IClaimableComponent>();
            if (claimable == null) { return false; }
            // Example: a town claimed by team 2 and checked for team 1 gives false, so it lands in
            // TownsBeingAttacked.
            return claimable.ClaimedTeamId.Equals(teamId);
        }
    }
}
