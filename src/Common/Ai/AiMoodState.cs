/*
 * Stores eight mood weights per container and pairs a current container with a target container in
 * one serializable state.
 */
using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [System.Serializable]
    public class AiCommanderMoodContainer
    {
        /// <summary>
        /// Indexed by casting the mood to int, so every AiCommanderMood value must fall in 0..7 or
        /// the accessors throw IndexOutOfRangeException.
        /// </summary>
        [SerializeField] private float[] _values = new float[8];

        public void SetValue(AiCommanderMood mood, float value) => _values[(int)mood] = value;

        public float GetValue(AiCommanderMood mood) => _values[(int)mood];

        /// <summary>
        /// Negative weights count as zero in the total but are not clamped in the numerator. With
        /// weights {2, -1, 6, 0, …}, mood 0 gives 2 / 8 = 0.25, and a negative weight returns a
        /// negative share.
        /// </summary>
        public float GetNormalizedValue(AiCommanderMood mood)
        {
            var current = _values[(int)mood];
            var total = _values.Sum(t => math.max(0, t));

            if (total <= 0)
                return 0;

            return current / total;
        }
    }

    [Serializable]
    public class AiMoodState : IAiMoodState
    {
        [SerializeField] private AiCommanderMoodContainer _currentMood = new();
        [SerializeField] private AiCommanderMoodContainer _targetMood = new();

        public AiCommanderMoodContainer CurrentMood
        {
            get => _currentMood;
            set => _currentMood = value;
        }

        public AiCommanderMoodContainer TargetMood
        {
            get => _targetMood;
            set => _targetMood = value;
        }
    }
}
