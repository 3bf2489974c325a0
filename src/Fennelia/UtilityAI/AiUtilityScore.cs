using System;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// A utility score on the normalised 0..1 scale; the transforming members return a new score.
    /// </summary>
    [Serializable]
    public struct AiUtilityScore
    {
        public static readonly AiUtilityScore Discard = new AiUtilityScore(0f);
        public static readonly AiUtilityScore Never = new AiUtilityScore(0f);
        public static readonly AiUtilityScore IfNothingElse = new AiUtilityScore(0.01f);
        public static readonly AiUtilityScore AlmostNever = new AiUtilityScore(0.05f);
        public static readonly AiUtilityScore VeryRarely = new AiUtilityScore(0.1f);
        public static readonly AiUtilityScore Rarely = new AiUtilityScore(0.25f);
        public static readonly AiUtilityScore Sometimes = new AiUtilityScore(0.4f);
        public static readonly AiUtilityScore Default = new AiUtilityScore(0.5f);
        public static readonly AiUtilityScore Often = new AiUtilityScore(0.6f);
        public static readonly AiUtilityScore VeryOften = new AiUtilityScore(0.75f);
        public static readonly AiUtilityScore AlmostAlways = new AiUtilityScore(0.9f);
        public static readonly AiUtilityScore Always = new AiUtilityScore(1f);

        private readonly float _value;

        public AiUtilityScore(float value)
        {
            _value = value;
        }

        /// <summary>
        /// A score from the value limited to 0..1.
        /// </summary>
        public static AiUtilityScore Clamped(float value)
        {
            return new AiUtilityScore(Clamp(value, 0f, 1f));
        }

        /// <summary>
        /// A score from the value limited to min..max.
        /// </summary>
        public static AiUtilityScore Clamped(float value, AiUtilityScore min, AiUtilityScore max)
        {
            return new AiUtilityScore(Clamp(value, min._value, max._value));
        }

        /// <summary>
        /// The mean of the given scores; no scores give Discard.
        /// </summary>
        public static AiUtilityScore Average(params float[] scores)
        {
            if (scores == null || scores.Length == 0)
            {
                return Discard;
            }

            var sum = 0f;
            foreach (var score in scores)
            {
                sum += score;
            }

            return new AiUtilityScore(sum / scores.Length);
        }

        /// <summary>
        /// The given value limited to 0..1; the current value is not used.
        /// </summary>
        public AiUtilityScore SetClamped(float value)
        {
            return Clamped(value);
        }

        /// <summary>
        /// 1 minus the score, so a low need becomes a high score. For example 0.25 becomes 0.75.
        /// </summary>
        public AiUtilityScore Invert()
        {
            return new AiUtilityScore(1f - _value);
        }

        public AiUtilityScore Add(float amount)
        {
            return new AiUtilityScore(_value + amount);
        }

        public AiUtilityScore Clamp01()
        {
            return Clamped(_value);
        }

        public AiUtilityScore ClampBetween(AiUtilityScore min, AiUtilityScore max)
        {
            return new AiUtilityScore(Clamp(_value, min._value, max._value));
        }

        /// <summary>
        /// Maps the score, limited to 0..1, linearly onto min..max. For example 0.5 scaled between
        /// 0.2 and 0.6 gives 0.4.
        /// </summary>
        public AiUtilityScore ScaleBetween(AiUtilityScore min, AiUtilityScore max)
        {
            return new AiUtilityScore(ScaleBetween(_value, min._value, max._value));
        }

        /// <summary>
        /// Makes up for the shrinking of a product of many scores below 1; for example 0.5 among 4
        /// considerations becomes 0.6875.
        /// </summary>
        public AiUtilityScore Compensate(int considerationCount)
        {
            if (considerationCount <= 1)
            {
                return this;
            }

            var modification = 1f - 1f / considerationCount;
            var makeUp = (1f - _value) * modification;
            return new AiUtilityScore(_value + makeUp * _value);
        }

        internal static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        internal static float ScaleBetween(float value, float min, float max)
        {
            return min + Clamp(value, 0f, 1f) * (max - min);
        }

        public static implicit operator float(AiUtilityScore score)
        {
            return score._value;
        }

        public static implicit operator AiUtilityScore(float value)
        {
            return new AiUtilityScore(value);
        }

        public static AiUtilityScore operator *(AiUtilityScore score, float factor)
        {
            return new AiUtilityScore(score._value * factor);
        }

        public override string ToString()
        {
            return _value.ToString("0.###");
        }
    }
}
