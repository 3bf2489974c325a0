/*
 * One side's battle record: team id, encounter name, settable colours, commander, troop and spell
 * statistics, outcome, neutral and AI-control flags with the AI difficulty, and threat level.
 * Damage taken and damage inflicted are exposed as methods that return whole totals.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;

#nullable enable

namespace SongsOfConquest.Common.Statistics
{
    public interface IBattleTeamStatistics
    {
        public int TeamId { get; }
        string EncounterName { get; }
        public ColorCollection Colors { get; set; }
        public IBattleCommanderStatistics Commander { get; }
        public IBattleTroopStatistics[] Troops { get; }
        public List<IBattleSpellStatistics> Spells { get; }
        public BattleOutcome Outcome { get; }
        int GetTotalDamageTaken();
        int GetTotalDamageInflicted();

        bool WasNeutral { get; }
        bool WasAiControlled { get; }
        AiDifficulty AiDifficulty { get; }
        ThreatLevelPayload ThreatLevel { get; }
    }
}
