/*
 * Defines the serialized settings of one modifier and a helper that merges two lists of them,
 * summing amounts for entries that share type, propagation, application type and filter
 * evaluation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public struct BacteriaModifierData
    {
        [Header("Data")]
        [SerializeField] BacteriaPropagation _propagation;
        [SerializeField] BacteriaModifierType _type;
        [SerializeField] BacteriaModifierApplicationType _applicationType;
        /// <summary>
        /// Values saved under the field name _modifierData still load into this field.
        /// </summary>
        [FormerlySerializedAs("_modifierData")]
        [SerializeField] int _amountToAdd;
        public BacteriaPropagation Propagation => _propagation;

        /// <summary>
        /// Percentage-based types always report Value, whatever _applicationType holds, so such
        /// types take the integer path in BacteriaModifier.
        /// </summary>
        public BacteriaModifierApplicationType ApplicationType
        {
            get
            {
                if (TypeIsPercentageBased())
                    return BacteriaModifierApplicationType.Value;

                return _applicationType;
            }
        }

        public BacteriaModifierType Type => _type;

        /// <summary>
        /// Settable so MergeModifiers can sum amounts on a copy and write it back.
        /// </summary>
        public int AmountToAdd
        {
            get => _amountToAdd;
            set => _amountToAdd = value;
        }
        
        [Header("Filters")]
        [SerializeField] BacteriaPropagationFilterEvaluation _filterEvaluation;
        [SerializeField] List<BacteriaPropagationFilter> _filters;
        public BacteriaPropagationFilterEvaluation FilterEvaluation => _filterEvaluation;
        public IReadOnlyList<BacteriaPropagationFilter> Filters => _filters;
        public bool HasFilters => _filters.Count > 0;

        public BacteriaModifierData(BacteriaPropagation propagation,
                                    BacteriaModifierType type,
                                    int modifierData,
                                    BacteriaModifierApplicationType applicationType,
                                    IEnumerable<BacteriaPropagationFilter> filters,
                                    BacteriaPropagationFilterEvaluation filterEvaluation)
        {
            _propagation     = propagation;
            _type            = type;
            _amountToAdd     = modifierData;
            _applicationType = applicationType;
            // Always a fresh list, so later changes to the caller's collection do not reach it;
            // null filters leave it empty.
            _filters         = new List<BacteriaPropagationFilter>();

            if (filters != null)
                _filters.AddRange(filters);

            _filterEvaluation = filterEvaluation;
        }
 
        private bool TypeIsPercentageBased()
        {
            return _type.IsPercentageBased();
        }
    }
    
    public static class BacteriaModifierDataExtensions
    {
        /// <summary>
        /// Returns a new list starting with a's entries in order; each entry of b either adds its
        /// amount to the first matching entry or is appended. With a holding a matching amount of 2
        /// and b one of 3, the output holds a single entry of 5. Filter lists are not compared, so
        /// a merged entry keeps the filters of the earlier entry, and neither input list is
        /// changed.
        /// </summary>
        public static List<BacteriaModifierData> MergeModifiers(List<BacteriaModifierData> a, List<BacteriaModifierData> b)
        {
            var output = new List<BacteriaModifierData>(a);

            foreach (var data in b)
            {
                var index = output.FindIndex(x => x.Type == data.Type && x.Propagation == data.Propagation &&
                                                  x.ApplicationType == data.ApplicationType && x.FilterEvaluation == data.FilterEvaluation);
                if (index == -1)
                {
                    output.Add(data);
                }
                else
                {
                    // The entry is a struct, so the indexer yields a copy; writing it back is what
                    // keeps the new sum.
                    var modified = output[index];
                    modified.AmountToAdd += data.AmountToAdd;
                    output[index] = modified;
                }
            }

            return output;
        }
    }
}
