using System.Linq;
using Fennelia.Utilities;
using System.Collections.Generic;

using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Reads the grudge multiplier one team's AI holds against another, keyed by the pair of team
    /// ids.
    /// </summary>
    public class GrudgeDecisionInput : AbstractDecisionInputCache<(int myTeamId, int otherTeamId), GrudgeDecisionInput.Data>
    {
        public GrudgeDecisionInput(List<IInvalidationPolicy<(int myTeamId, int otherTeamId)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }
        protected override Data Create((int myTeamId, int otherTeamId) key)
        {
            // The first entry for the other team wins, and a missing entry gives 1: a list holding
            // only team 3 at 1.5 yields 1.5 for team 3 and 1 for team 4.
            return new Data(AdventureFacade.Teams.Get(key.myTeamId).Ai.Grudge.Grudges.Where(g=>g.TeamId == key.otherTeamId).Select(g=>g.Value).DefaultIfEmpty(1).First());
        }
        public class Data
        {
            public readonly float GrudgeMultiplier;
            public Data(float grudgeMultiplier)
            {
                GrudgeMultiplier = grudgeMultiplier;
            }
        }
    }
}
