/*
 * Mutable serializable record of one troop stack in a battle. It holds the troop's id and
 * reference, damage taken and inflicted, moves, ability uses, unit count before the fight, and
 * whether it came from a garrison. Both damage records start as empty objects, so
 * DamageStatistics.Add can add to them without a null check. BattleTeamStatistics sums their
 * Amount across all troops.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class BattleTroopStatistics : IBattleTroopStatistics
    {
        [SerializeField]
        private int _id;

        [SerializeField]
        private TroopReference _reference;

        [SerializeField]
        private DamageStatistics _damageTaken = new DamageStatistics();

        [SerializeField]
        private DamageStatistics _damageInflicted = new DamageStatistics();

        [SerializeField]
        private int _moves;

        [SerializeField]
        private int _abilityUses;

        [SerializeField]
        private bool _isFromGarrison;

        [SerializeField]
        private int _unitsBeforeFight;

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public TroopReference Reference
        {
            get => _reference;
            set => _reference = value;
        }

        /// <summary>
        /// The setter replaces the whole record, discarding anything already added to the old one.
        /// </summary>
        public DamageStatistics DamageTaken
        {
            get => _damageTaken;
            set => _damageTaken = value;
        }

        public bool IsFromGarrison
        {
            get => _isFromGarrison;
            set => _isFromGarrison = value;
        }

        public DamageStatistics DamageInflicted
        {
            get => _damageInflicted;
            set => _damageInflicted = value;
        }

        public int Moves
        {
            get => _moves;
            set => _moves = value;
        }

        public int AbilityUses
        {
            get => _abilityUses;
            set => _abilityUses = value;
        }

        public int UnitsBeforeFight
        {
            get => _unitsBeforeFight;
            set => _unitsBeforeFight = value;
        }
    }
}
