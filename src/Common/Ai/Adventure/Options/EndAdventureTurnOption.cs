/*
 * Ends the team's adventure turn once no living commander has anything left to do. The option
 * carries a small fixed score at the lowest rank. It is thrown away while any commander is not
 * exhausted or can still move or interact. Execute then starts the pooled end-turn action and
 * returns at once.
 */
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Gamestate;
using UnityEngine.AddressableAssets;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class EndAdventureTurnOption : PoolableAdventureOption, IReinitializable<ITeamState>
    {
        private IAiAction _endTurnAction;
        private ITeamState _team;

        /// <summary>
        /// Only one instance is created up front for the pool.
        /// </summary>
        public override int InitialPoolCount => 1;


        public void Reinitialize(ITeamState team)
        {
            _team = team;
            // Each reinitialize takes a fresh end-turn action from the pool.
            _endTurnAction = AiPool.Action.Take<EndAdventureTurnAction>();
        }


        public override void Reset()
        {
            base.Reset();
            _team = null;
            _endTurnAction = null;
        }


        protected override void InitConsiderations()
        {
            Consider("Base Score", _ =>
            {
                var calculation = TakeCalculation();
                // This fixed 0.08 at VeryLow rank is the only score this option produces; the
                // second consideration can only veto it.
                calculation.Score = 0.08f;
                calculation.Rank = CalculationRank.VeryLow;
                return calculation;
            });

            Consider("Are there still commanders that want to perform actions", input =>
            {
                foreach (var commander in input.AdventureFacade.Commanders.GetForTeam(TeamId, includeDead: false))
                {
                    // A single commander that is not exhausted, or that can still move or
                    // interact, is enough to keep the turn going.
                    if (!input.Blackboard.IsExhausted(commander) || input.CanMoveOrInteract(commander))
                        return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });
        }


        public override Async Execute()
        {
            // The end-turn action is started, and this option reports completion immediately
            // without waiting on it.
            _endTurnAction.Execute();
            return Async.MakePrecompleted();
        }

        public override byte Icon => AiDebuggerIcon.endTurn;

        public override int Sorting => (int)AiSortingFactors.Extreme;

        public override string Name => $"Ending turn for team {PrettyDebug(_team)}";

        public override int TeamId => _team.Id;
    }
}
