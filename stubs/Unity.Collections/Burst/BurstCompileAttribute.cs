// Stand-in for the game engine's Unity.Burst [BurstCompile]: marks code for the native compiler (no effect here).
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}
