/*
 * Serializable multiplier setting for a map entity: it stores a value and min and max bounds, and
 * hands back that value only when overrideDefaultValue is set, otherwise the caller's default.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class MapEntityMultiplier
    {
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue;

        public bool overrideDefaultValue;
        public float value;

        public MapEntityMultiplier(float minValue = 0.0f, float maxValue = 1.0f, float initialValue = 1.0f)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            value = initialValue;
        }
        
        /// <summary>
        /// The bounds play no part here; with override off, GetValue(0.5f) returns 0.5f whatever
        /// value holds.
        /// </summary>
        public float GetValue(float defaultValue)
        {
            if (!overrideDefaultValue)
                return defaultValue;

            return value;
        }
        
        public float MinValue => _minValue;
        
        public float MaxValue => _maxValue;
    }
}
