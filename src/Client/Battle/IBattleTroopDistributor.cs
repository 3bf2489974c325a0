/*
 * Maps an integer grid point to a float2 offset using Unity.Mathematics types.
 */
using Unity.Mathematics;

namespace SongsOfConquest.Client.Battle
{
	public interface IBattleTroopDistributor
	{
		float2 GetOffset(int2 point);
	}
}
