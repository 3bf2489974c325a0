// Stand-in for the game engine's Unity.Collections [WriteOnly]: marks a job field the job only writes (no effect here).
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }
}
