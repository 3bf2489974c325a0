/*
 * Caches a threat assessment for each ordered pair of commander ids, where Item1 is the commander
 * doing the judging and Item2 the one being judged. Create rates each commander together with its
 * troops, scales the target's rating by the judge's threat-perception modifier unless the target's
 * team is neutral, and turns both ratings into a threat level. When entries expire is up to the
 * invalidation policies passed to the base class.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderThreatDecisionInput : AbstractDecisionInputCache<(int, int), CommanderThreatDecisionInput.Data>
    {
        [Inject] private IThreatLevelUtility _threatLevelUtility;
        [Inject] private ModifyThreatPerceptionDecisionInput _modifyThreatPerception;

        public CommanderThreatDecisionInput(List<IInvalidationPolicy<(int, int)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

        protected override Data Create((int, int) key)
        {
            var fromCommander = AdventureFacade.Commanders.Get(key.Item1);
            var toCommander = AdventureFacade.Commanders.Get(key.Item2);

            var self = _threatLevelUtility.GetThreatValue(fromCommander, AdventureFacade.Troops.GetForCommander(fromCommander.Id));
            var other = _threatLevelUtility.GetThreatValue(toCommander, AdventureFacade.Troops.GetForCommander(toCommander.Id));

            var toCommanderTeam = AdventureFacade.Teams.Get(toCommander.TeamId);

            // Neutral targets are measured at face value; only non-neutral teams are seen through
            // the judge's perception modifier, so swapping the key order gives a different result.
            if (!toCommanderTeam.GetIsNeutral())
            {
                var threatMod = _modifyThreatPerception.Get(fromCommander.Id).Modifier;
                other *= threatMod;
            }

            var result = _threatLevelUtility.GetThreatLevel(self, other);

            return new Data(result);
        }

        public class Data
        {
            public readonly ThreatLevelPayload Threat;

            public Data(ThreatLevelPayload threat)
            {
                Threat = threat;
            }
        }
    }
}
