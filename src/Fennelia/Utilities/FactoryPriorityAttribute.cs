using System;

namespace Fennelia.Utilities
{
    /// <summary>Order in which a factory considers the marked type; higher comes first, unmarked types count as 0.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class FactoryPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public FactoryPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }
}
