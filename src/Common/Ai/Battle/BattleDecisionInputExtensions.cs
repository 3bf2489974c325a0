/*
 * Lets callers look up a troop's target-decision data by passing the troop itself, not its Id.
 */
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Common.Ai.Battle
{
    public static class BattleDecisionInputExtensions
    {
        public static BattleTargetDecisionInput.Data Get(this BattleTargetDecisionInput input,
            IBattleTroopState troop) => input.Get(troop.Id);
    }
}
