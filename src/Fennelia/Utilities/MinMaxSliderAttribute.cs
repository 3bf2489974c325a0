using System;

namespace Fennelia.Utilities
{
    /// <summary>Marks a value to be edited with a slider between the given limits.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MinMaxSliderAttribute : Attribute
    {
        public MinMaxSliderAttribute(float min, float max)
        {
        }
    }
}
