// Stand-in for the game engine's Unity.Mathematics int3: a 3-component int vector.
namespace Unity.Mathematics
{
    public struct int3
    {
    }
}
