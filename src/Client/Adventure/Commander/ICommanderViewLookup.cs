/*
 * Exposes read-only facts about one commander's view: its tile, world and transform positions, its
 * collider bounds, its latest look direction and view state, its last movement path, and the
 * commander definition, state and usage it shows. OnNewCommanderSet is a settable callback that
 * sits beside the HasCommanderSet flag.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Effects;
using Fennelia.Pathfinding;
using Fennelia.Selection;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewLookup : ISpecialEffectTarget
	{
		Vector3 LatestLookDirection { get; }
		CommanderViewStateType LatestViewState { get; }
		ICommanderDefinition Definition { get; }
		ICommanderState CommanderState { get; }
		bool HasCommanderSet { get; }
		Action OnNewCommanderSet { get; set; }
		PathNode[] LastMovementPath { get; }
		Vector2Int TilePosition { get; }
		CommanderUsageType Usage { get; }
		Bounds ColliderBounds { get; }
		Vector3 WorldPosition { get; }
		SongsOfConquest.Client.UI.ITransform WorldTransform { get; }
	}
}
