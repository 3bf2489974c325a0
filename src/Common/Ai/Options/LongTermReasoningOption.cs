/*
 * A pooled AI option that is always chosen, with rank 10, to run long-term reasoning for one team.
 * When it executes, it first refreshes that team's end-game flag on the blackboard, at most once
 * per round. It then runs a TeamReasoningAction that is created on first use and kept for later
 * uses. Reinitialize must be called before execution, because Execute and TeamId read the team it
 * sets.
 */
using System;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Options
{
    public class LongTermReasoningOption : PoolableAdventureOption, IReinitializable<ITeamState>, IAiOptionDebugDetails
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private AdventureDecisionInput _decisionInput;
        [Inject] private IThreatLevelUtility _threatLevelUtility;
        
        private TeamReasoningAction _action = null;
        private ITeamState _team;
        
        /// <summary>
        /// A pool of one: only a single instance is made up front.
        /// </summary>
        public override int InitialPoolCount => 1;

        public void Reinitialize(ITeamState team)
        {
            _team = team;
            // The action is kept after Reset, so a reused instance only reinitializes it for the
            // new team instead of creating a new one.
            if (_action == null)
            {
                _action = AiFactory.Action.Create<TeamReasoningAction>() as TeamReasoningAction;
            }
            _action.Reinitialize(_team);
        }

        protected override void InitConsiderations()
        {
            // The score is always AiUtilityScore.Always and the rank is always 10, whatever the
            // input.
            Consider("Always Choose", _ =>
            {
                var calc = TakeCalculation();
                calc.Score = (float) AiUtilityScore.Always;
                calc.Rank = 10;
                return calc;
            });
        }

        public override Async Execute()
        {
            EndGameBlackboardObject endGame;
            Blackboard.TryGetEndGameData(_team.Id, out endGame);
            
            //recalculate every round
            var isEndgame = false;
            // The flag is recomputed when there is no entry yet or when the stored round is
            // earlier than the current round. Later executions in the same round keep the stored
            // value.
            if (endGame == null || endGame.Round < _adventureFacade.RoundNumber)
            {
                var phase = _team.CalculateGamePhase();
                
                // In any phase other than Mid, Late or VeryLate, the flag stays false.
                if (phase == GamePhase.Mid || phase == GamePhase.Late || phase == GamePhase.VeryLate)
                {
                    float teamValue = 0;
                    float maxOpposingValue = 0;
                    foreach (var team in _adventureFacade.Teams.All)
                    {
                        // Dead and neutral teams are left out of the comparison entirely.
                        if (!team.IsAlive || team.GetIsNeutral())
                        {
                            continue;
                        }
                        float teamLifeValue = 0;
                        foreach (var com in _adventureFacade.Commanders.GetForTeam(team.Id))
                        {
                            // A team's strength is the sum of the threat values of its commanders.
                            // A team with no commanders counts as 0.
                            teamLifeValue +=_decisionInput.CommanderThreatValue.Get(com).ThreatValue;
                        }
                        if (team.Id == _team.Id)
                            teamValue = teamLifeValue;
                        else
                            maxOpposingValue = Math.Max(maxOpposingValue, teamLifeValue);
                    }
                    // The team is in the endgame when its strength is more than twice that of its
                    // strongest living opponent. For example, 500 against opponents of 200 and 240
                    // gives 500 > 480, which is true; against 250 it gives 500 > 500, which is
                    // false. With no opponents at all, any strength above 0 counts.
                    isEndgame = teamValue > maxOpposingValue * 2;
                }

                // An existing entry is updated in place and a new one is added only the first
                // time, so the blackboard holds one end-game entry per team.
                if (endGame != null)
                    endGame.Reconfigure(_adventureFacade.RoundNumber, isEndgame);
                else
                    Blackboard.AddObject(new EndGameBlackboardObject(_team.Id, _adventureFacade.RoundNumber, isEndgame));
            }
            return _action.Execute();
        }

        public override void Reset()
        {
            base.Reset();
            // Only the team is cleared. The action is kept for the next Reinitialize.
            _team = null;
        }

        public override string Name => "Long term reasoning for team: " + PrettyDebug(_team);
        public override byte Icon => AiDebuggerIcon.strategic;
        public override int TeamId => _team.Id;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
