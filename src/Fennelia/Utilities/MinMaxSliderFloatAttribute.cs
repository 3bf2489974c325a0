using System;

namespace Fennelia.Utilities
{
    /// <summary>Marks a range field to be edited with a two-handle slider between the given limits.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MinMaxSliderFloatAttribute : Attribute
    {
        public float Min { get; }
        public float Max { get; }

        public MinMaxSliderFloatAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
