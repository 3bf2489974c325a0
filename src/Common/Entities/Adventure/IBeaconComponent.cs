/*
 * Map entity component reporting whether teleportation is allowed and which grid positions it
 * targets for a given team.
 */
using System;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IBeaconComponent : IMapEntityComponent, IDisposable
	{
		bool AllowTeleportation { get; }

		Vector2Int[] GetTargetPositions(int teamId);
	}
}
