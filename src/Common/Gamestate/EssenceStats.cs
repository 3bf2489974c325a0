/*
 * Keeps five integer essence values in serialized fields and wraps each one in a modifiable stat
 * created in the constructor. The wrappers read and write those same fields through getter and
 * setter lambdas. CopyFrom writes the fields directly, and GetValue and GetAllEssences read
 * through the wrappers. An EssenceType is mapped to its wrapper by a switch, and any type without
 * a case throws. A troop flag, fixed at construction, gives every wrapper a minimum base value.
 * GetCopy builds a fresh instance with the same flag and copies the original values into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class EssenceStats : IEssenceStats, IPurgeModifiableStats
    {
        #region Injected

        private readonly bool _isForTroop;

        #endregion

        #region Injected properties

        public IModifiableStats<int> Order { get; }

        public IModifiableStats<int> Creation { get; }

        public IModifiableStats<int> Chaos { get; }

        public IModifiableStats<int> Arcana { get; }

        public IModifiableStats<int> Destruction { get; }

        #endregion

        public EssenceStats(bool isForTroop)
        {
            _isForTroop = isForTroop;
            // Stays null unless the stats belong to a troop. For a troop, all five wrappers share
            // a minimum base value of 6.
            Func<int> minBaseValue = null;
            if (_isForTroop)
            {
                minBaseValue = () => 6;
            }
            // The getter and setter lambdas bind each wrapper to its serialized field, so a value
            // set through the wrapper lands in that field. The third argument supplies 0 for every
            // stat.
            Order = new ModifiableStatsInt(() => _order, x => _order = x, () => 0, minBaseValue:minBaseValue);
            Creation = new ModifiableStatsInt(() => _creation, x => _creation = x, () => 0, minBaseValue:minBaseValue);
            Chaos = new ModifiableStatsInt(() => _chaos, x => _chaos = x, () => 0, minBaseValue:minBaseValue);
            Arcana = new ModifiableStatsInt(() => _arcana, x => _arcana = x, () => 0, minBaseValue:minBaseValue);
            Destruction = new ModifiableStatsInt(() => _destruction, x => _destruction = x, () => 0, minBaseValue:minBaseValue);
        }

        /// <summary>
        /// Forwards the purge to all five wrappers in turn. What a purge removes is decided by the
        /// wrapper type.
        /// </summary>
        public void PurgeModifiableStats()
        {
            Order.PurgeModifiableStats();
            Creation.PurgeModifiableStats();
            Chaos.PurgeModifiableStats();
            Arcana.PurgeModifiableStats();
            Destruction.PurgeModifiableStats();
        }

        #region Members

        /// <summary>
        /// Unity serializes these fields. They are initialised to zero before the constructor runs,
        /// so the wrappers never see an unset value.
        /// </summary>
        [SerializeField] private int _order = 0;
        [SerializeField] private int _creation = 0;
        [SerializeField] private int _chaos = 0;
        [SerializeField] private int _arcana = 0;
        [SerializeField] private int _destruction = 0;

        #endregion

        #region Essence Stat Methods

        /// <summary>
        /// Takes each stat's OriginalValue rather than its GetValue result and writes it straight
        /// into the backing field. The wrappers themselves are not replaced.
        /// </summary>
        public void CopyFrom(IEssenceStats other)
        {
            _order = other.Order.OriginalValue;
            _creation = other.Creation.OriginalValue;
            _chaos = other.Chaos.OriginalValue;
            _arcana = other.Arcana.OriginalValue;
            _destruction = other.Destruction.OriginalValue;
        }

        /// <summary>
        /// Shared by all instances and filled on the first GetAllEssences call, so the enum is
        /// reflected only once.
        /// </summary>
        private static EssenceType[] _allEssenceTypes;
        
        public List<(EssenceType essenceType, int amount)> GetAllEssences()
        {
            List<(EssenceType, int)> result = new List<(EssenceType, int)>();
            if (_allEssenceTypes == null)
            {
                _allEssenceTypes = (EssenceType[]) Enum.GetValues(typeof(EssenceType));
            }
            for (var i = 0; i < _allEssenceTypes.Length; i++)
            {
                var type = _allEssenceTypes[i];
                int value = GetValue(type);
                // Zero-valued essences are left out. An instance whose five essences all read 0
                // returns an empty list.
                if (value == 0)
                {
                    continue;
                }
                result.Add((type, value));
            }
            
            return result;
        }
        
        public int GetValue(EssenceType type)
        {
            switch (type)
            {
                case EssenceType.Order:
                    return Order.GetValue();
                case EssenceType.Creation:
                    return Creation.GetValue();
                case EssenceType.Chaos:
                    return Chaos.GetValue();
                case EssenceType.Arcana:
                    return Arcana.GetValue();
                case EssenceType.Destruction:
                    return Destruction.GetValue();
                // Any enum value beyond the five handled here throws. Because GetAllEssences walks
                // every enum value, it would throw as well.
                default:
                    throw new InvalidOperationException(
                        $"EssenceStats.cs: Cannot get the essence value of:{type}. It is not supported and needs programming!");
            }
        }

        public bool IsForTroop => _isForTroop;

        #endregion
    }

    public static class EssenceStatsExtensions
    {
        /// <summary>
        /// Passing IsForTroop keeps the same minimum base value rule on the copy. Only original
        /// values are carried over.
        /// </summary>
        public static IEssenceStats GetCopy(this IEssenceStats stats)
        {
            EssenceStats result = new EssenceStats(stats.IsForTroop);
            result.CopyFrom(stats);
            return result;
        }
    }
}
