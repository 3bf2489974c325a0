/*
 * Base for per-troop battle options that first run a subclass preparation hook and then a pooled
 * BattleTroopReasoningAction for the same troop. Reinitialize must run before Execute, because it
 * sets Troop and binds the action. Execute chains the two Async results and completes its own only
 * after both finish.
 */
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai.Battle
{
    public abstract class
        AbstractBattleTroopShortTermReasoningOption : PoolableBattleOption, IReinitializable<
            IBattleTroopState>
    {
        private BattleTroopReasoningAction _action;

        protected IBattleTroopState Troop { get; private set; }
        
        public sealed override Async Execute()
        {
            var retAsync = new Async();
            BeforeShortTerm().Wait(() =>
            {
                _action.Execute().Wait(() =>
                {
                    retAsync.Complete();
                });
            });

            return retAsync;
        }

        protected abstract Async BeforeShortTerm();
        
        public void Reinitialize(IBattleTroopState troop)
        {
            Troop = troop;
            // The action is created once per instance and then reused, being rebound to each new
            // troop.
            if (_action == null)
            {
                _action = AiFactory.Action.Create<BattleTroopReasoningAction>() as BattleTroopReasoningAction;
            }

            _action.Reinitialize(Troop);
        }

        public override int TeamId => Troop.TeamId;
    }
}
