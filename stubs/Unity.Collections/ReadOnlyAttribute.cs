// Stand-in for the game engine's Unity.Collections [ReadOnly]: marks a job field the job only reads (no effect here).
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
