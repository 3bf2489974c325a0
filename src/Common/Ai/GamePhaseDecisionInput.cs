/*
 * Caches, for each team id, the AI's current game phase and the score behind it. Both come from a
 * single run of a pooled GamePhaseCalculator.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using Fennelia.Utilities;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai
{
    public class GamePhaseDecisionInput : AbstractDecisionInputCache<int, GamePhaseDecisionInput.Data>
    {

        public class Data
        {
            public readonly AiGamePhase GamePhase;
            public readonly AiUtilityScore GamePhaseScore;

            public Data(AiGamePhase gamePhase, AiUtilityScore gamePhaseScore)
            {
                GamePhase = gamePhase;
                GamePhaseScore = gamePhaseScore;
            }
        }

        public GamePhaseDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int teamId)
        {
            // The order matters: the calculator is reset for this team and calculated before
            // Phase() and NeedScore are read from that run.
            var gamePhaseCalculator = AiPool.Calculator.Take<GamePhaseCalculator>();
            gamePhaseCalculator.Reinitialize(AdventureFacade.Teams.Get(teamId));
            gamePhaseCalculator.Calculate();
            return new Data(gamePhaseCalculator.Phase(), gamePhaseCalculator.NeedScore);
        }
    }
}
