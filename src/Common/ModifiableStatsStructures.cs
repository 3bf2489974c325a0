/*
 * Wraps stored stat values with temporary modifiers. Each stored value is read and written through
 * delegates supplied by its owner, while the flat and percent modifiers live in the wrapper and
 * combine as (original + flat) * (1 + percent). The int version can clamp its result to a minimum
 * and maximum. The range version can hold its lower end fixed and raise both ends to an absolute
 * floor. The custom version keys many float stats by identifier and syncs their base values with a
 * serialized array. PurgeModifiableStats resets the modifiers and leaves the stored values alone.
 */
using System;
using System.Linq;
using UnityEngine;
using Utilities = Fennelia.Utilities;

namespace SongsOfConquest.Common
{
    [Serializable]
    public struct CustomModifiableStats : ICustomModifiableStats, IPurgeModifiableStats, ISerializationCallbackReceiver
    {
        [Serializable]
        public struct SerializableCustomStatsEntry
        {
            public string identifier;
            public float value;
        }
        
        /// <summary>
        /// Delegates to the owner's serialized array: OnAfterDeserialize reads through the getter
        /// and OnBeforeSerialize writes through the setter.
        /// </summary>
        private Func<SerializableCustomStatsEntry[]> _getSerializedEntry;
        private Action<SerializableCustomStatsEntry[]> _setSerializedEntry;

        [Serializable]
        private class StatsEntry
        {
            public string identifier;
            public float originalValue;
            public float valueModifier;
            public float percentModifier;
        }

        /// <summary>
        /// A reference type inside a struct, so copies of one CustomModifiableStats share the same
        /// entries.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, StatsEntry> _values;

        public CustomModifiableStats(
            Func<SerializableCustomStatsEntry[]> getOriginalValue,
            Action<SerializableCustomStatsEntry[]> setOriginalValue
            )
        {
            _getSerializedEntry = getOriginalValue;
            _setSerializedEntry = setOriginalValue;
            _values = new System.Collections.Generic.Dictionary<string, StatsEntry>();

            // Reads the entries already held in the serialized array on construction.
            OnAfterDeserialize();
        }

        /// <summary>
        /// Creates and stores a zeroed entry for an unknown identifier. Even reads such as GetValue
        /// therefore add that identifier, which OnBeforeSerialize then writes out with value 0.
        /// </summary>
        private StatsEntry GetEntry(string identifier)
        {
            if (_values.ContainsKey(identifier))
            {
                return _values[identifier];
            }

            var result = new StatsEntry()
            {
                identifier = identifier
            };

            _values.Add(identifier, result);
            
            return result;
        }

        public void AddPercentModifier(string identifier, float value)
        {
            var entry = GetEntry(identifier);
            // Percent modifiers accumulate. Adding 0.1 twice gives 0.2, which scales the value by
            // 1.2.
            entry.percentModifier += value;
        }
        
        public void Overwrite(string identifier, float value)
        {
            var entry = GetEntry(identifier);
            entry.originalValue = value;
        }

        public float GetOriginalValue(string identifier)
        {
            return GetEntry(identifier).originalValue;
        }

        public float GetValueModifier(string identifier)
        {
            return GetEntry(identifier).valueModifier;
        }

        public float GetValue(string identifier)
        {
            var entry = GetEntry(identifier);

            // Example: original 10, flat modifier 2 and percent 0.5 give (10 + 2) * 1.5 = 18.
            return (entry.originalValue + entry.valueModifier) * (1 + entry.percentModifier);
        }

        /// <summary>
        /// Keeps originalValue, so values set by Overwrite or read from serialization survive the
        /// purge.
        /// </summary>
        public void PurgeModifiableStats()
        {
            foreach (var kvp in _values)
            {
                kvp.Value.valueModifier = 0;
                kvp.Value.percentModifier = 0;
            }
        }

        public void OnAfterDeserialize()
        {
            var entry = _getSerializedEntry();
            // Replaces every entry and discards any modifiers. An identifier that appears twice in
            // the array makes Dictionary.Add throw.
            _values.Clear();

            for (var i = 0; i < entry.Length; ++i)
            {
                var serializable = entry[i];
                
                _values.Add(serializable.identifier, new StatsEntry()
                {
                    identifier = serializable.identifier,
                    originalValue = serializable.value
                });
            }
        }

        public void OnBeforeSerialize()
        {
            // Writes only identifiers and original values, so modifiers are not saved.
            var value = _values.Select(kvp =>
                new SerializableCustomStatsEntry()
                {
                    identifier = kvp.Key,
                    value = kvp.Value.originalValue
                }).ToArray();

            _setSerializedEntry(value);
        }

        internal void CopyFrom(CustomModifiableStats custom)
        {
            // The entries are copied into an array before the Clear below, so copying from a
            // struct that shares this dictionary still works. Each entry is a new object, so later
            // changes to the source's modifiers do not reach this one.
            var stats = custom._values?.Values.Select(x =>
                new StatsEntry()
                {
                    identifier = x.identifier,
                    originalValue = x.originalValue,
                    valueModifier = x.valueModifier,
                    percentModifier = x.percentModifier
                }).ToArray();
                
            _values.Clear();
            
            // A source with no dictionary leaves this one empty rather than unchanged.
            if (stats == null) return;
            
            foreach (var o in stats)
            {
                _values.Add(o.identifier, o);
            }
        }
    }

    public struct ModifiableStatsInt : IMinMaxModifiableStats<int>, IModifiableStats<int>, IPurgeModifiableStats
    {
        /// <summary>
        /// Read through the delegate on each access, so changes made by the owner show up at once.
        /// </summary>
        public int OriginalValue => _getOriginalValue();
        public int ValueModifier { readonly get; set; }
        public float PercentModifier { readonly get; set; }

        private readonly Func<int> _getOriginalValue;
        private readonly Action<int> _setOriginalValue;

        private Func<int> _getMinValue;
        private Action<int> _setMinValue;

        private Func<int> _getMaxValue;
        private Action<int> _setMaxValue;

        /// <summary>
        /// Holds min and max when the owner supplied no delegates for them. Because it is a class,
        /// the lambdas below and copies of this struct all share it.
        /// </summary>
        private MinMaxRestrictionContainer _minMaxRestrictionContainer;

        public ModifiableStatsInt(
            Func<int> getOriginalValue,
            Action<int> setOriginalValue,
            Func<int> getMinValue = null,
            Action<int> setMinValue = null,
            Func<int> getMaxValue = null,
            Action<int> setMaxValue = null
        )
        {
            _getOriginalValue = getOriginalValue;
            _setOriginalValue = setOriginalValue;
            _getMinValue = getMinValue;
            _setMinValue = setMinValue;
            _getMaxValue = getMaxValue;
            _setMaxValue = setMaxValue;

            ValueModifier = 0;
            PercentModifier = 0;

            _minMaxRestrictionContainer = new MinMaxRestrictionContainer();
        }

        public void Overwrite(int value)
        {
            _setOriginalValue(value);
        }

        public void OverwriteMinValue(int value)
        {
            var restrictionContainer = _minMaxRestrictionContainer;
            // Falls back to the internal container only when no delegate was passed to the
            // constructor. Once a getter exists, GetValue starts clamping to this minimum.
            _setMinValue ??= (newValue) => restrictionContainer.MinValue = newValue;
            _getMinValue ??= () => restrictionContainer.MinValue;
            _setMinValue(value);
        }

        public void OverwriteMaxValue(int value)
        {
            var restrictionContainer = _minMaxRestrictionContainer;
            // Same fallback as for the minimum. A bound that was never set stays unbounded in
            // GetValue.
            _setMaxValue ??= (newValue) => restrictionContainer.MaxValue = newValue;
            _getMaxValue ??= () => restrictionContainer.MaxValue;
            _setMaxValue(value);
        }

        public int GetValue()
        {
            var unclamped = GetUnrestrictedValue();
            // Missing bounds default to int.MinValue and int.MaxValue. Example: original 10, flat
            // 2 and percent 0.25 give 15; with a maximum of 14 the result is 14.
            return Mathf.Clamp(unclamped, _getMinValue != null ? _getMinValue() : int.MinValue, _getMaxValue != null ? _getMaxValue() : int.MaxValue);
        }

        public int GetUnrestrictedValue()
        {
            // The cast truncates toward zero: (10 + 2) * 1.1 = 13.2 becomes 13, and -3.5 becomes
            // -3.
            return (int)((OriginalValue + ValueModifier) * (1 + PercentModifier));
        }

        public void PurgeModifiableStats()
        {
            // The stored value and any min or max bounds are kept; only the modifiers return to
            // zero.
            ValueModifier = 0;
            PercentModifier = 0;
        }
        public override string ToString()
        {
            return GetValue().ToString();
        }

        private class MinMaxRestrictionContainer
        {
            public int MinValue;
            public int MaxValue;
        }

        /// <summary>
        /// Same as the main constructor, but the stored value reads as at least minBaseValue (when
        /// given) before any modifier applies.
        /// </summary>
        public ModifiableStatsInt(Func<int> getOriginalValue, Action<int> setOriginalValue, Func<int> getMinValue, Func<int> minBaseValue)
            : this(minBaseValue == null ? getOriginalValue : () => Math.Max(getOriginalValue(), minBaseValue()), setOriginalValue, getMinValue)
        {
        }
    }

    public struct ModifiableStatsFloat : IModifiableStats<float>, IPurgeModifiableStats
    {
        public float OriginalValue => _getOriginalValue();
        public float ValueModifier { readonly get; set; }
        public float PercentModifier { readonly get; set; }

        private Func<float> _getOriginalValue;
        private Action<float> _setOriginalValue;

        public ModifiableStatsFloat(
            Func<float> getOriginalValue,
            Action<float> setOriginalValue
        )
        {
            _getOriginalValue = getOriginalValue;
            _setOriginalValue = setOriginalValue;

            ValueModifier = 0;
            PercentModifier = 0;
        }

        public void Overwrite(float value)
        {
            _setOriginalValue(value);
        }

        public float GetValue()
        {
            // Applies no clamping, so GetUnrestrictedValue returns the same result.
            return (OriginalValue + ValueModifier) * (1 + PercentModifier);
        }

        public float GetUnrestrictedValue()
        {
            return GetValue();
        }

        public void PurgeModifiableStats()
        {
            ValueModifier = 0;
            PercentModifier = 0;
        }

        public override string ToString()
        {
            return GetValue().ToString();
        }
    }

    public struct ModifiableStatsMinMax : IModifiableStats<Fennelia.Utilities.MinMax>, IPurgeModifiableStats
    {
        public Fennelia.Utilities.MinMax OriginalValue => _getOriginalValue();
        public Fennelia.Utilities.MinMax ValueModifier { readonly get; set; }
        public float PercentModifier { readonly get; set; }

        private Func<Fennelia.Utilities.MinMax> _getOriginalValue;
        private Action<Fennelia.Utilities.MinMax> _setOriginalValue;
        private Func<int> _getAbsoluteMinValue;
        /// <summary>
        /// When set, the lower end ignores the modifiers and keeps the stored minimum.
        /// </summary>
        private bool _lockedMin;

        public ModifiableStatsMinMax(
            Func<Fennelia.Utilities.MinMax> getOriginalValue,
            Action<Fennelia.Utilities.MinMax> setOriginalValue,
            Func<int> getAbsoluteMinValue = null,
            bool lockedMin = false
        )
        {
            _getOriginalValue = getOriginalValue;
            _setOriginalValue = setOriginalValue;
            _getAbsoluteMinValue = getAbsoluteMinValue;
            _lockedMin = lockedMin;

            ValueModifier = new Fennelia.Utilities.MinMax();
            PercentModifier = 0;
        }

        public void Overwrite(Fennelia.Utilities.MinMax value)
        {
            _setOriginalValue(value);
        }

        public Fennelia.Utilities.MinMax GetValue()
        {
            // Example: stored (2, 5), flat (1, 1) and percent 0.5 give a min of (2 + 1) * 1.5 =
            // 4.5, truncated to 4, and a max of 9. With _lockedMin the min stays 2.
            var minValue = _lockedMin ? OriginalValue.min : (int)((OriginalValue.min + ValueModifier.min) * (1 + PercentModifier));
            var maxValue = (int)((OriginalValue.max + ValueModifier.max) * (1 + PercentModifier));

            // The absolute minimum raises both ends, so with a floor of 3 the locked example above
            // becomes (3, 9).
            return _getAbsoluteMinValue != null
            ? new Fennelia.Utilities.MinMax(Mathf.Max(_getAbsoluteMinValue(), minValue), Mathf.Max(_getAbsoluteMinValue(), maxValue))
            : new Fennelia.Utilities.MinMax(minValue, maxValue);
        }

        /// <summary>
        /// The range with its modifiers but without the absolute minimum raising its ends.
        /// </summary>
        public Fennelia.Utilities.MinMax GetUnrestrictedValue()
        {
            var minValue = _lockedMin ? OriginalValue.min : (int)((OriginalValue.min + ValueModifier.min) * (1 + PercentModifier));
            var maxValue = (int)((OriginalValue.max + ValueModifier.max) * (1 + PercentModifier));
            return new Fennelia.Utilities.MinMax(minValue, maxValue);
        }

        public void PurgeModifiableStats()
        {
            ValueModifier = new Fennelia.Utilities.MinMax();
            PercentModifier = 0;
        }

        public override string ToString()
        {
            return GetValue().ToString();
        }
    }
}
