/*
 * Caches, per acting commander and region, the most threatening hostile commander in that region
 * and its threat payload. GetLargestThreat first scans the commanders listed in the region. Unless
 * the top level is already Futile, it then scans commanders stored in the region's towns and
 * settlements. Both scans use the shared commander threat level cache and the same enemy test, and
 * keep the commander with the highest threat level.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionRoamingThreatDecisionInput : AbstractDecisionInputCache<(int commanderId, int regionId), RegionRoamingThreatDecisionInput.Data>
    {
        public class Data
        {
            /// <summary>
            /// Holds ThreatLevelPayload.none, paired with a null Commander, when no hostile
            /// commander was found.
            /// </summary>
            public ThreatLevelPayload LargestThreat;
            public ICommanderState Commander;

            public Data(ThreatLevelPayload largestThreat, ICommanderState commander)
            {
                LargestThreat = largestThreat;
                Commander = commander;
            }
        }

        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IRegionManager<AdventureRegionData> _regionManager;
        [Inject]
        private CommanderThreatLevelDecisionInput _commanderThreatLevel;
        
        public RegionRoamingThreatDecisionInput(List<IInvalidationPolicy<(int commanderId, int regionId)>> keyPolicies, List<IInvalidationPolicy> policies) 
            : base(keyPolicies, policies) { }

        protected override Data Create((int commanderId, int regionId) key)
        {
            var largestThreat = GetLargestThreat(AdventureFacade.Commanders.Get(key.commanderId), _regionManager.Data.All[key.regionId]);
            return new Data(largestThreat.Item1, largestThreat.Item2);
        }

        private (ThreatLevelPayload, ICommanderState) GetLargestThreat(ICommanderState actingCommander, IRegion<AdventureRegionData> region)
        {
            var largestThreat = ThreatLevelPayload.none;
            ICommanderState largestCommander = null;
            foreach (var commanderkeyPair in region.Data.Commanders)
            {
                if (IsRoamingEnemy(actingCommander, commanderkeyPair.Value))
                {
                    var threat = _commanderThreatLevel.Get(actingCommander, commanderkeyPair.Value).Threat;
                    // Threat levels are compared, not threat values, and only a strictly higher
                    // level replaces the current one, so the first commander found at a level is
                    // kept. Reaching Futile ends the scan early, since nothing can exceed it.
                    if (threat.threatLevel > largestThreat.threatLevel)
                    {
                        largestThreat = threat;
                        largestCommander = commanderkeyPair.Value;
                        if (largestThreat.threatLevel == ThreatLevel.Futile)
                        {
                            break;
                        }
                    }
                }
            }

            // Stored commanders are examined only if the roaming scan did not already reach
            // Futile. The break inside this loop leaves only the entity loop.
            if (largestThreat.threatLevel != ThreatLevel.Futile)
            {
                foreach (var entityKeyPair in region.Data.Entities)
                {
                    // Only town or settlement entities with a commander currently stored are
                    // considered; other entities and empty storages are passed over.
                    if (entityKeyPair.Value.Entity.Category.IsTownOrSettlement() && entityKeyPair.Value.Entity.TryGetComponent<ICommanderStorageComponent>(out var storageComponent)
                        && storageComponent.HasStoredCommander)
                    {
                        var commander = _adventureFacade.Commanders.Get(storageComponent.StoredCommanderId);
                        if (IsRoamingEnemy(actingCommander, commander))
                        {
                            var threat = _commanderThreatLevel.Get(actingCommander, commander).Threat;
                            if (threat.threatLevel > largestThreat.threatLevel)
                            {
                                largestThreat = threat;
                                largestCommander = commander;
                                if (largestThreat.threatLevel == ThreatLevel.Futile)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return (largestThreat, largestCommander);
        }

        /// <summary>
        /// A commander counts as an enemy when it is not empty and its team is not in partnership
        /// with the acting commander's team.
        /// </summary>
        private bool IsRoamingEnemy(ICommanderState actingCommander, ICommanderState potentialEnemy)
        {
            return !potentialEnemy.GetIsEmpty() && !AdventureFacade.Teams.IsInPartnership(actingCommander.TeamId, potentialEnemy.TeamId);
        }
    }
}
