/*
 * Wraps a pooled ExhaustCommanderAction in an AI option that scores AlmostNever with rank 10.
 * Reinitialize stores the commander, takes an action from the injected pool the first time, and
 * points that action at the commander. Execute simply returns the action's own Async. Reset drops
 * both references, so the next Reinitialize takes a fresh action from the pool.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class ExhaustCommanderOption : PoolableAdventureOption, IReinitializable<ICommanderState>, IAiOptionDebugDetails
    {
        [Inject] private IAiPool _aiPool;

        private ICommanderState _commander;
        private ExhaustCommanderAction _exhaustAction;

        public override int InitialPoolCount => 1;

        public override Async Execute()
        {
            return _exhaustAction.Execute();
        }

        protected override void InitConsiderations()
        {
            Consider("Static low score and rank", _ =>
            {
                var calculation = TakeCalculation();
                calculation.Score = AiUtilityScore.AlmostNever;
                calculation.Rank = 10;
                return calculation;
            });
        }

        public void Reinitialize(ICommanderState commander)
        {
            _commander = commander;
            // The action is taken from the pool only while none is held. Later calls reuse it and
            // only reinitialize it for the new commander.
            if (_exhaustAction == null)
            {
                _exhaustAction = _aiPool.Action.Take<ExhaustCommanderAction>();
            }

            _exhaustAction.Reinitialize(_commander);
        }

        public override void Reset()
        {
            _commander = null;
            _exhaustAction = null;
        }

        /// <summary>
        /// Reads _commander, which is set by Reinitialize and cleared by Reset.
        /// </summary>
        public override string Name => $"Exhaust {PrettyDebug(_commander)} at {Position}";
        public override byte Icon => AiDebuggerIcon.wait;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override int TeamId => _commander.TeamId;
    }
}
