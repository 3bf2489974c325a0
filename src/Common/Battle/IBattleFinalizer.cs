/*
 * Finalizes a battle through a command response builder. It is given the attacking, winning and
 * losing commanders, per-troop results and post-battle actions.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle
{
    public interface IBattleFinalizer
    {
        void FinalizeBattle(IAbstractCommandResponseBuilder responseBuilder,
            ICommanderState attackingCommander,
            ICommanderState winningCommander,
            ICommanderState losingCommander,
            BattleFinalizerTroopResult[] troopResults,
            PostBattleAction[] postBattleActions);
    }
}
