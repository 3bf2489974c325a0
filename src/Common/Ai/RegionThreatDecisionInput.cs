/*
 * Finds the largest threat a commander faces from armies in one region, keyed by commander id and
 * region id. It keeps only non-empty commanders whose team is not in partnership with the acting
 * team. It asks the commander threat decision input about each such pairing and keeps the payload
 * with the highest threat level.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Zenject;
using System.Collections.Generic;
using SongsOfConquest.Regions;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai
{
    public class
        RegionThreatDecisionInput : AbstractDecisionInputCache<(int commanderId, int regionId), RegionThreatDecisionInput.Data>
    {
        public class Data
        {
            public ThreatLevelPayload LargestThreat;

            public Data(ThreatLevelPayload largestThreat)
            {
                LargestThreat = largestThreat;
            }
        }
        
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] private CommanderThreatDecisionInput _commanderThreat;
        
        public RegionThreatDecisionInput([NotNull] List<IInvalidationPolicy<(int commanderId, int regionId)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

        protected override Data Create((int commanderId, int regionId) key)
        {
            return new Data(GetLargestThreat(
                AdventureFacade.Commanders.Get(key.commanderId),
                _regionManager.Data.All[key.regionId]));
        }
        
        private ThreatLevelPayload GetLargestThreat(ICommanderState actingCommander, IRegion<AdventureRegionData> region)
        {
            var armies = region.Data.Commanders.Where(kvp => IsRoamingEnemy(actingCommander, kvp.Value));
            // The search starts from the none payload, which is returned unchanged when the region
            // holds no qualifying army.
            var largestThreat = ThreatLevelPayload.none;
            foreach (var army in armies)
            {
                var threat = _commanderThreat.Get((actingCommander.Id, army.Value.Id)).Threat;
                // The comparison is strict, so among equal threat levels the first army found is
                // kept.
                if (threat.threatLevel > largestThreat.threatLevel)
                {
                    largestThreat = threat;
                    // A Futile threat ends the scan early, and later armies are not queried.
                    if (largestThreat.threatLevel == ThreatLevel.Futile)
                    {
                        break;
                    }
                }
            }

            return largestThreat;
        }
        
        private bool IsRoamingEnemy(ICommanderState actingCommander, ICommanderState potentialEnemy)
        {
            // Empty armies are ignored, and so are teams in partnership with the acting team.
            return !potentialEnemy.GetIsEmpty() && !AdventureFacade.Teams.IsInPartnership(actingCommander.TeamId, potentialEnemy.TeamId);
        }
    }
}
