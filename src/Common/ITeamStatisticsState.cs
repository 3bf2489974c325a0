/*
 * Per-round team statistics with aggregate queries over all rounds. Records are reached through
 * All or by round number. Most members are read-only queries, but the last battle location, last
 * battle encounter name and beacon teleport count can also be set.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public interface ITeamStatisticsState
    {
        TeamStatisticsRoundState[] All { get; }
        TeamStatisticsRoundState GetRoundData(int roundNumber);
        bool DidRandomEventOccur(RandomEventReference eventReference);
        int GetTotalNumberOfBattlesLost();
        int GetTotalNumberOfBattlesWon();
        int GetTotalNumberOfBattles();
        int GetTotalNumberOfQuickBattles();
        int GetHighestArmyValue();
        int GetTotalNumberOfRandomEvents();
        int GetMaxResourceIncome(ResourceType type);
        int GetMaxUnspentResources(ResourceType type);
        /// <summary>
        /// Unlike the queries around it, this and LastBattleEncounterName can be set directly.
        /// </summary>
        Vector2Int LastBattleLocation { get; set; }
        string LastBattleEncounterName { get; set; }
        int GetMaxAliveWielders();
        int GetMaxTownsOrSettlement();
        GamePhase GetHighestGamePhase();
        int GetWielderMaxLevel();
        int GetLastRound();
        /// <summary>
        /// Can be set as well as read, so callers can update the count in place.
        /// </summary>
        int BeaconTeleportCount { get; set; }
    }
}
