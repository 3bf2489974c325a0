/*
 * Gives commanders by battle role (current, opponent, attacker, defender), by team and by uid. It
 * also exposes a list of all commanders with Add and Clear, and essence figures per commander.
 */
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleCommander-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface ICommonBattleCommanderFacade
    {
        ICommanderState Current { get; }
        ICommanderState Opponent { get; }
        ICommanderState Attacker { get; }
        ICommanderState Defender { get; }
        ICommanderState GetForTeam(int teamId);

        IList<ICommanderState> All { get; }

        ICommanderState Get(int uid);
        void Add(ICommanderState commander);
        void Clear();
        /// <summary>
        /// Income is asked per commander and essence type. GetTotalEssenceAmounts returns one
        /// commander's amounts as a dictionary keyed by EssenceType.
        /// </summary>
        int GetTroopEssenceIncome(int commanderId, EssenceType essenceType);
        Dictionary<EssenceType, int> GetTotalEssenceAmounts(int commanderId);
    }
}
