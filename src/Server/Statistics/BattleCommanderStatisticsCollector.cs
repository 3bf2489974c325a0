/*
 * Holds one battle commander's statistics record, seeded with the commander's id and reference and
 * zero XP. Its response handler is empty, so responses do not update the record here.
 */
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Statistics;
using UnityEngine;

namespace SongsOfConquest.Server.Statistics
{
    [System.Serializable]
    public class BattleCommanderStatisticsCollector : IStatistic
    {
        /// <summary>
        /// BattleTeamStatisticsCollector stores this same object as its team's Commander entry.
        /// </summary>
        [SerializeField] private BattleCommanderStatistics _commanderStatistic;
        public BattleCommanderStatistics CommanderStatistic => _commanderStatistic;

        public BattleCommanderStatisticsCollector(ICommanderState battleCommander)
        {
            _commanderStatistic = new BattleCommanderStatistics();
            CommanderStatistic.Id = battleCommander.Id;
            CommanderStatistic.Reference = battleCommander.Reference;
            CommanderStatistic.XpGained = 0;
        }

        public void HandleResponseExecuted(ICommandResponse response)
        {

        }
    }
}
