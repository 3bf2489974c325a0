/*
 * Summary of one battle: siege, quick and replay flags, start time and length in seconds, mode,
 * threat level, and team statistics for the attacker and the defender.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine.Analytics;

#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleStatistics
    {
        bool WasSiegeBattle { get; }
        int SecondsPassedAtStartOfBattle { get; }
        int BattleLengthInSeconds { get; }

        IBattleTeamStatistics Attacker { get; }
        IBattleTeamStatistics Defender { get; }
        BattleMode BattleMode { get; }
        ThreatLevelPayload ThreatLevel { get; }
        bool WasQuickBattle { get; }
        bool WasReplayBattle { get; }
    }
}
