using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Score helpers for plain floats and for shaping a score through an easing curve.
    /// </summary>
    public static class AiUtilityScoreExtensionMethods
    {
        /// <summary>
        /// Maps the value, limited to 0..1, linearly onto min..max.
        /// </summary>
        public static float ScaleBetween(this float value, float min, float max)
        {
            return AiUtilityScore.ScaleBetween(value, min, max);
        }

        /// <summary>
        /// Limits the value to min..max.
        /// </summary>
        public static float ClampBetween(this float value, AiUtilityScore min, AiUtilityScore max)
        {
            return AiUtilityScore.Clamp(value, min, max);
        }

        /// <summary>
        /// Runs the score, limited to 0..1, through the given easing curve.
        /// </summary>
        public static AiUtilityScore EvaluateCurve(this AiUtilityScore score, Curves.Type curve)
        {
            return new AiUtilityScore(Curves.Evaluate(score.Clamp01(), curve));
        }
    }
}
