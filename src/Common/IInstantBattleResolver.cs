/*
 * Resolves a battle without playing it, giving a winner flag and per-troop results.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Combined outcome: the attacker won or lost, plus one finalizer result per troop.
    /// </summary>
    public struct InstantBattleResult
    {
        public bool wasAttackerVictorious;
        public BattleFinalizerTroopResult[] troopResults;
    }
    
    public interface IInstantBattleResolver
    {
        /// <summary>
        /// Resolves the battle from both sides' commanders and troops.
        /// </summary>
        InstantBattleResult Resolve(ICommanderState attackingCommander, IEnumerable<ITroopState> attackingTroops, ICommanderState defendingCommander, IEnumerable<ITroopState> defendingTroops);
        /// <summary>
        /// Resolves without commanders, using each side's perceived threat level and AI difficulty;
        /// each side's arguments appear in attacker-then-defender order.
        /// </summary>
        InstantBattleResult Resolve(ThreatLevelPayload attackerPerceivedThreatLevel, IEnumerable<ITroopState> attackingTroops, AiDifficulty attackerDifficulty, ThreatLevelPayload defenderPerceivedThreatLevel, IEnumerable<ITroopState> defendingTroops, AiDifficulty defenderDifficulty);
    }
}
