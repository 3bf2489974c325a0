/*
 * Wraps the team's CalculateGamePhase for the utility AI. Calculate stores the returned score as
 * the need score and keeps the phase, which Phase returns until the next Calculate on this
 * instance.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class GamePhaseCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ITeamState>
    {
        private ITeamState _team;
        private AiGamePhase _phase;

        public void Reinitialize(ITeamState team)
        {
            _team = team;
        }

        public override void Calculate()
        {
            var (score, phase) = _team.CalculateGamePhase();
            NeedScore = score;
            _phase = phase;
        }

        /// <summary>
        /// Holds a meaningful value only after Calculate has run for the current team.
        /// </summary>
        public AiGamePhase Phase()
        {
            return _phase;
        }
    }
}
