/*
 * Map entity component describing a camera focus point by its name, focus distance type, panning
 * speed, panning offset and position offset.
 */
using System;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ICameraFocusPointComponent : IMapEntityComponent, IDisposable
	{
		string Name { get; }

        CameraFocusPointType CameraFocusPointType { get; }

        float PanningSpeed { get; }

        Vector2 PanningOffset { get; }

		Vector2 PositionOffset { get; }
	}
}
