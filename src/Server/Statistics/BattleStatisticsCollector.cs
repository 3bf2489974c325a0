/*
 * Assembles the statistics for one battle. It creates one team collector per side and builds
 * BattleStatistics from the two teams' BattleTeamStatistics objects. Executed responses are
 * forwarded to the attacker collector and then to the defender collector, which update their own
 * team records.
 */
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;

namespace SongsOfConquest.Server.Statistics
{
    public class BattleStatisticsCollector : IStatistic
    {
        public BattleStatistics Stats { get; }
        public BattleTeamStatisticsCollector Attacker { get; }
        public BattleTeamStatisticsCollector Defender { get; }

        public BattleStatisticsCollector(
            BattleMode battleMode,
            ThreatLevelPayload threatLevel,
            ThreatLevelPayload defenderThreatLevel,
            MapFormat map, 
            int secondsPassed,
            ITeamState attackingTeam, 
            ICommanderState attackingCommander, 
            IBattleTroopState[] attackingTroops,
            ITeamState defendingTeam, 
            ICommanderState defendingCommander, 
            IBattleTroopState[] defendingTroops,
            bool wasQuickBattle,
            bool wasReplay)
        {
            // Whether the battle counts as a siege comes from the map's metadata type, not from
            // the battle mode.
            bool isSiege = map.Metadata.Type.IsSiege();
            // Each team collector throws InvalidOperationException when its troop array is null or
            // empty, so construction fails if either side has no troops.
            Attacker = new BattleTeamStatisticsCollector(attackingTeam, attackingCommander, attackingTroops, threatLevel);
            Defender = new BattleTeamStatisticsCollector(defendingTeam, defendingCommander, defendingTroops, defenderThreatLevel);
            // Only the attacker's threat level goes into the battle-wide record; the defender's
            // threat level is kept on the Defender team record.
            Stats = new BattleStatistics(secondsPassed, isSiege, battleMode, Attacker.BattleTeamStatistics, Defender.BattleTeamStatistics, threatLevel, wasQuickBattle, wasReplay);
        }

        public void HandleResponseExecuted(ICommandResponse response)
        {
            Attacker.HandleResponseExecuted(response);
            Defender.HandleResponseExecuted(response);
        }
    }
}
