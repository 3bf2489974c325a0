/*
 * Mutable serializable record of one side in a battle. It holds the team id, encounter name,
 * colors, commander record, troop records, spells cast and outcome. It also records whether the
 * side was neutral or AI-controlled, with what AI difficulty and threat level. Damage totals are
 * not stored; they are summed from the troop records on each request. Interface-typed setters cast
 * back to the concrete serialized types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class BattleTeamStatistics : IBattleTeamStatistics
    {
        [SerializeField]
        private int _teamId;

        [SerializeField]
        private string _encounterName;

        [SerializeField]
        private global::ColorCollection _colors;

        /// <summary>
        /// The commander record exists from the start, while the troop array stays null until
        /// Troops is set, which the damage totals treat as zero.
        /// </summary>
        [SerializeField]
        private BattleCommanderStatistics _commanderStats = new BattleCommanderStatistics();

        [SerializeField]
        private BattleTroopStatistics[] _troopStats;

        [SerializeField]
        private List<BattleSpellStatistics> _spellStats = new List<BattleSpellStatistics>();

        [SerializeField]
        private BattleOutcome _outcome;

        [SerializeField]
        private bool _wasNeutral;

        [SerializeField]
        private bool _wasAiControlled;

        [SerializeField]
        private AiDifficulty _aiDifficulty;

        [SerializeField]
        private ThreatLevelPayload _threatLevel;

        public int TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }

        public string EncounterName
        {
            get => _encounterName;
            set => _encounterName = value;
        }

        public global::ColorCollection Colors
        {
            get => _colors;
            set => _colors = value;
        }

        public IBattleCommanderStatistics Commander
        {
            get => _commanderStats;
            // The cast means assigning any other IBattleCommanderStatistics implementation throws
            // InvalidCastException; the Troops setter below has the same rule for its array.
            set => _commanderStats = (BattleCommanderStatistics)value;
        }

        public IBattleTroopStatistics[] Troops
        {
            get => _troopStats;
            set => _troopStats = (BattleTroopStatistics[])value;
        }

        /// <summary>
        /// Builds a new list on each read, so adding to the result records nothing; use AddSpell to
        /// add a spell.
        /// </summary>
        public List<IBattleSpellStatistics> Spells => _spellStats.Cast<IBattleSpellStatistics>().ToList();

        public void AddSpell(BattleSpellStatistics spell)
        {
            _spellStats.Add(spell);
        }

        public BattleOutcome Outcome
        {
            get => _outcome;
            set => _outcome = value;
        }

        /// <summary>
        /// Example: troops that took 30 and 12 damage give 42; with no troop array the result is 0.
        /// </summary>
        public int GetTotalDamageTaken()
        {
            if (Troops == null)
            {
                return 0;
            }

            var total = 0;
            foreach (var troop in Troops)
            {
                total += troop.DamageTaken.Amount;
            }

            return total;
        }

        /// <summary>
        /// Same sum as GetTotalDamageTaken, but over each troop's inflicted damage.
        /// </summary>
        public int GetTotalDamageInflicted()
        {
            if (Troops == null)
            {
                return 0;
            }

            var total = 0;
            foreach (var troop in Troops)
            {
                total += troop.DamageInflicted.Amount;
            }

            return total;
        }

        public bool WasNeutral
        {
            get => _wasNeutral;
            set => _wasNeutral = value;
        }

        public bool WasAiControlled
        {
            get => _wasAiControlled;
            set => _wasAiControlled = value;
        }

        public AiDifficulty AiDifficulty
        {
            get => _aiDifficulty;
            set => _aiDifficulty = value;
        }

        public ThreatLevelPayload ThreatLevel
        {
            get => _threatLevel;
            set => _threatLevel = value;
        }
    }
}
