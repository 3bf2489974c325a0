/*
 * Gives the battle AI a fallback move that ends the current troop's turn. Its one consideration
 * always returns a fixed low score of 0.1, so it is picked only when nothing scores higher.
 * Executing it issues the end-turn command at once and returns an Async that is already complete.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using Fennelia.Utilities;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleEndTurnOption : PoolableBattleOption, IReinitializable
    {
        private readonly ICommonBattleFacade _battleFacade;

        public BattleEndTurnOption(ICommonBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        public override int InitialPoolCount => 1;

        public void Reinitialize() { }

        protected override void InitConsiderations()
        {
            Consider("End Turn",
                _ => {
                    var utilityCalculation = TakeCalculation(10);
                    // The score is fixed rather than computed from the battle state.
                    utilityCalculation.Score = 0.1f;
                    return utilityCalculation;
                });
        }

        public override Async Execute()
        {
            _battleFacade.Commands.EndTurn();
            return Async.MakePrecompleted();
        }

        public override string Name => "End Turn";

        public override int Sorting => 1000;

        public override byte Icon => AiDebuggerIcon.endTurn;

        /// <summary>
        /// The team is read from whichever troop is current at the moment this property is queried.
        /// </summary>
        public override int TeamId => _battleFacade.Troops.Current.TeamId;
    }
}
