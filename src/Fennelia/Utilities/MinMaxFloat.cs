/*
 * Serializable float range, used as MinMaxCurve's key value; GetRandomValue passes both ends to
 * the engine's float Range, which can return either end.
 */
using System;

namespace Fennelia.Utilities
{
    /// <summary>An inclusive floating-point range.</summary>
    [Serializable]
    public struct MinMaxFloat
    {
        public float min;
        public float max;

        public MinMaxFloat(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float GetRandomValue()
        {
            return UnityEngine.Random.Range(min, max);
        }

        public override string ToString() => $"[{min}-{max}]";
    }
}
