/*
 * Maintains one IsSiegeDefenderBlackboardObject per team, recording whether the defending team
 * keeps holding the siege. The decision is read from the team's IsAggressorBlackboardObject, so
 * that object must already be on the blackboard. The considerations limit the option to siege maps
 * and to teams whose earlier flag is not false and whose aggressor object exists. They score it
 * 100 only when a round has passed since the last decision. Execute replaces the team's old flag
 * with one stamped with the current round.
 */
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class SiegeDefenderReasoningOption : PoolableBattleOption, IReinitializable<ITeamState>
    {
        /// <summary>
        /// Minimum number of rounds between two decisions, compared with RoundOfDecision in the
        /// "Time has gone" consideration.
        /// </summary>
        private readonly int _roundsBetweenReevaluation = 1;
        
        [Inject] private ICommonBattleFacade _battleFacade;
        [Inject] private IPlatformNameManager _platformNameManager;

        private ITeamState _team;
        
        public sealed override Fennelia.Utilities.Async Execute()
        {
            RemoveExistingBlackboardObjects();
            AddBlackboardObject();
            return Fennelia.Utilities.Async.MakePrecompleted();
        }
        
        private void RemoveExistingBlackboardObjects()
        {
            Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
                .Where(o => o.TeamId == _team.Id)
                .ForEach(o => Blackboard.RemoveObject(o));
        }
        
        private void AddBlackboardObject()
        {
            bool isDefendingAndAggressor = false;
            // Non-defending teams always get a false flag.
            if (_team.Id == _battleFacade.Teams.DefendingTeam.Id)
            {
                var aggressorBlackboard = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                    .FirstOrDefault(x => x.TeamId == _team.Id);
                // The flag is true only when the team's aggressor object exists and says it is not
                // the aggressor.
                isDefendingAndAggressor = aggressorBlackboard != null && !aggressorBlackboard.IsAggressor;
            }

            Blackboard.AddObject(new IsSiegeDefenderBlackboardObject(_team.Id, isDefendingAndAggressor,
                _battleFacade.Queue.CurrentRound));
        }

        public void Reinitialize(ITeamState team)
        {
            _team = team;
        }

        public override void Reset()
        {
            base.Reset();
            _team = null;
        }

        protected sealed override void InitConsiderations()
        {
            Consider("Is siege", _ =>
            {
                var mapType = _battleFacade.Level.MapType;
                return mapType.IsSiege() ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });

            // Once a false flag is stored, the option is thrown away from then on; because Execute
            // no longer runs, that flag is never replaced.
            Consider("Has already abandoned defending siege", _ =>
            {
                var mineBlackboard = Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
                    .FirstOrDefault(x => x.TeamId == _team.Id);
                return mineBlackboard == null || mineBlackboard.IsSiegeDefender
                    ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });
            
            // Without the team's aggressor object there is nothing to base the decision on, so the
            // option is discarded.
            Consider("Has aggressor", _ =>
            {
                var mineBlackboard = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                    .FirstOrDefault(x => x.TeamId == _team.Id);
                return mineBlackboard == null
                    ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });
            
            Consider("Time has gone", _ =>
            {
                var calc = EditableOptionUtilities.TakeCalculation(AiPool, 40);
                
                float score = 0;
                var teamStateBlackboard = Blackboard
                    .GetObjects<IsSiegeDefenderBlackboardObject>()
                    .FirstOrDefault(x => x.TeamId == _team.Id);
                // Example: a decision in round 3 scores 0 while the current round is 3 and 100
                // from round 4 on; with no earlier flag it scores 100 at once.
                if (teamStateBlackboard == null
                    || _battleFacade.Queue.CurrentRound - teamStateBlackboard.RoundOfDecision >= _roundsBetweenReevaluation)
                {
                    score = 100f;
                }

                calc.Score = score;
                return calc;
            });
        }

        public override int TeamId => _team.Id;

        public override string Name => $"Re-evaluate if {_platformNameManager.GetName(_team)} should defend the siege";

        public override byte Icon => AiDebuggerIcon.strategic;
    }
}
