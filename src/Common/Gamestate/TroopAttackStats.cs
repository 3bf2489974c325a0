/*
 * Serializable troop attack stats: the raw fields sit behind modifiable-stat wrappers built in the
 * constructor, plus helpers for copying, resistance, and troop tiers. Each wrapper reads and
 * writes its serialized field through closures, so values set by deserialization or CopyFrom show
 * through the wrappers. CopyFrom and GetCopy carry only original values, and PurgeModifiableStats
 * clears the four wrappers. The extensions turn resistance into a damage multiplier and expand a
 * troop tier into a list of integers.
 */
using Fennelia.Utilities;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class TroopAttackStats : ITroopAttackStats, IPurgeModifiableStats
    {
        [SerializeField]
        private int _offense;

        [SerializeField]
        private MinMax _range;

        [SerializeField]
        private int _deadlyRange;

        [SerializeField]
        private bool _lobbing;

        [HideInInspector]
        [SerializeField]
        private int _resistancePercent;

        /// <summary>
        /// The wrappers must be built here because the properties are get-only; each captures this
        /// instance's fields.
        /// </summary>
        public TroopAttackStats()
        {
            Offense = new ModifiableStatsInt(
                () => _offense,
                (x) => { _offense = x; },
                () => 0,
                null,
                null,
                null);

            Range = new ModifiableStatsMinMax(
                () => _range,
                (x) => { _range = x; },
                () => 1,
                true);

            DeadlyRange = new ModifiableStatsInt(
                () => _deadlyRange,
                (x) => { _deadlyRange = x; },
                () => 0,
                null,
                null,
                null);

            ResistancePercent = new ModifiableStatsInt(
                () => _resistancePercent,
                (x) => { _resistancePercent = x; },
                () => 0,
                null,
                () => 90,
                null);
        }

        public IModifiableStats<int> Offense { get; }

        public IModifiableStats<MinMax> Range { get; }

        public IModifiableStats<int> DeadlyRange { get; }

        /// <summary>
        /// Lobbing has no wrapper, so it cannot be modified and is left alone by
        /// PurgeModifiableStats.
        /// </summary>
        public bool Lobbing { get => _lobbing; }

        public IModifiableStats<int> ResistancePercent { get; }

        public void CopyFrom(ITroopAttackStats other)
        {
            // Writing the raw fields directly means the copy starts with none of the other
            // object's modifications.
            _offense = other.Offense.OriginalValue; // Since this is about the original stats, let's use the original values
            _range = other.Range.OriginalValue;
            _deadlyRange = other.DeadlyRange.OriginalValue;
            _lobbing = other.Lobbing;
            _resistancePercent = other.ResistancePercent.OriginalValue;
        }

        public void PurgeModifiableStats()
        {
            Offense.PurgeModifiableStats();
            Range.PurgeModifiableStats();
            DeadlyRange.PurgeModifiableStats();
            ResistancePercent.PurgeModifiableStats();
        }

        private bool IsOffenseGreaterThanZeroEditor()
        {
            return _offense > 0;
        }
    }

    public static class TroopAttackStatsExtensions
    {
        public static ITroopAttackStats GetCopy(this ITroopAttackStats attackStats)
        {
            var copy = new TroopAttackStats();
            // The copy is a fresh TroopAttackStats, so it shares no wrapper with the source.
            copy.CopyFrom(attackStats);
            return copy;
        }

        /// <summary>
        /// ResistancePercent 25 gives 0.25 and a multiplier of 0.75, while 150 is capped at 1 and
        /// gives 0. A negative value is not capped, so -20 gives 1.2.
        /// </summary>
        public static float GetResistanceMultiplier(this ITroopAttackStats attackStats)
        {
            // We cast from percentage to decimal
            var playerPercentage = attackStats.ResistancePercent.GetValue() * 0.01f;

            // We then use 1 as the full damage and subtract
            return 1f - Mathf.Min(1f, playerPercentage);
        }
    }

    public static class TroopTierExtensions
    {
        /// <summary>
        /// Tiers overlap: 4 is in both Low and Medium, and 6 and 7 are in both Medium and High. A
        /// new array is built on every call, and any other tier throws.
        /// </summary>
        public static int[] ToArray(this TroopTier tier)
        {
            switch (tier)
            {
                case TroopTier.Low:
                    return new int[] { 0, 1, 2, 3, 4 };
                case TroopTier.Medium:
                    return new int[] { 4, 5, 6, 7 };
                case TroopTier.High:
                    return new int[] { 6, 7, 8, 9, 10 };
                default:
                    throw new NotImplementedException($"Missing implementation for {tier}");
            }
        }
    }
}
