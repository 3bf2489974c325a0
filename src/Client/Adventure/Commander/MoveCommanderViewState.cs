/*
 * Plays a commander's walk along its last movement path as a view state. HandleEnter turns the
 * path tiles into world points and builds a Catmull-Rom spline over them. HandleUpdate moves the
 * commander along that spline a little each frame, picks animations from the travel direction and
 * reports each change of tile. It can also pause the walk for the unclaimed-town tutorial.
 * HandleExit snaps the commander to the goal tile and completes the Async. When HandleEnter
 * registered that Async with the command waiter, completing it ends the wait.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Sound;
using Fennelia.Utilities;
using Fennelia.Utilities.Extensions;
using UnityEngine;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Effects;
using Fog;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public class MoveCommanderViewState : AbstractCommanderViewState
	{
		private static string MoveUpAnimationName    = "MoveUp";
		private static string MoveDownAnimationName  = "MoveDown";
		private static string MoveLeftAnimationName  = "MoveLeft";
		private static string MoveRightAnimationName = "MoveLeft";

		private ICommandWaiter              _commandWaiter;
		private ICommanderViewController    _controller;
		private ICommanderViewLookup        _lookup;
		private ICommanderViewStateHandler  _stateHandler;
		private IClientAdventureFacade      _adventureFacade;
		private ITutorialManager            _tutorialManager;
		private readonly ICommanderMovementDetector _commanderMovementDetector;

		private readonly ICartographyConverter     _converter;
		private          ITime                     _time;
		private          Async?                    _movementAsync;
		private          CatmullRomSpline3D?       _spline;
		/// <summary>
		/// Travel speed in world units per second. The per-frame step divides it by the spline
		/// length, so walk time grows with path length.
		/// </summary>
		private          float                     _speed        = 4f;
		private          Vector2Int                _goalPoint;
		/// <summary>
		/// Tile last reported to the movement detector, so each tile change is signalled exactly
		/// once.
		/// </summary>
		private          Vector2Int                _lastPoint    = Vector2Int.zero;
		private          float                     _timePassed;
		/// <summary>
		/// Stops the same clip from restarting every frame; null forces the next PlayAnimation call
		/// to start a clip.
		/// </summary>
		private          string?					   _previousAnimationName;
		private          Vector3                   _currentLookDir = Vector3.zero;
		private          IFogRenderer              _fogRenderer;
		private          ISpecialEffectsManager    _effectManager;
		private          IGroundSpecialEffectMappings _groundMappings;
		private          ISoundManager             _soundManager;
		/// <summary>
		/// Neutral towns with build sites, checked each frame for the tutorial. It is empty once
		/// the tutorial has been shown or when the current team isn't local.
		/// </summary>
		private          SongsOfConquest.Common.Entities.IMapEntity[] _unclaimedTownsToCheckForTutorial;
		/// <summary>
		/// While true, HandleUpdate returns early, freezing spline progress until the tutorial's
		/// Async finishes.
		/// </summary>
		private          bool                      _pausedForTutorial;

		public override CommanderViewStateType StateToHandle => CommanderViewStateType.Move;

		public MoveCommanderViewState(
			ICommandWaiter commandWaiter,
			ICommanderViewController controller,
			ICommanderViewLookup lookup,
			ICommanderViewStateHandler stateHandler,
			IClientAdventureFacade adventureFacade,
			ICartographyConverter converter,
			ITime time,
			IFogRenderer fogRenderer,
			ISpecialEffectsManager effectManager,
			IGroundSpecialEffectMappings groundMappings,
			ISoundManager soundManager,
			ITutorialManager tutorialManager,
			ICommanderMovementDetector commanderMovementDetector)
		{
			_commandWaiter  = commandWaiter;
			_controller     = controller;
			_lookup         = lookup;
			_stateHandler   = stateHandler;
			_adventureFacade = adventureFacade;
			_converter      = converter;
			_time           = time;
			_fogRenderer    = fogRenderer;
			_effectManager  = effectManager;
			_groundMappings = groundMappings;
			_soundManager   = soundManager;
			_tutorialManager = tutorialManager;
			_commanderMovementDetector = commanderMovementDetector;

			_lastPoint = _lookup.TilePosition;
		}

		public override void HandleEnter()
		{
			// A new Async is made on each entry; HandleExit completes it and clears the field.
			_movementAsync = new Async();
			_lastPoint = _lookup.TilePosition;
			// Commands wait on this movement under adaptive simultaneous turns, with at most one
			// team, or when the local team controls this commander. float.MaxValue effectively
			// removes the timeout.
			if (_adventureFacade.Teams.CurrentTurnStyle == SongsOfConquest.Common.TurnStyle.AdaptiveSimultaneous ||
			    _adventureFacade.Teams.CurrentTeams.Count() <= 1 ||
			    _adventureFacade.Teams.LocalTeamInControlId == _lookup.CommanderState.TeamId
				)
			{
				_commandWaiter.Wait(_movementAsync, GetType().Name, float.MaxValue);
			}
			// The path must hold at least one entry, since its last point becomes the goal tile.
			var path  = _lookup.LastMovementPath.ToList();
			var g     = path[^1].point;
			_goalPoint = new(g.x, g.y);

			// For a non-local turn where no path tile has fog value 255, the walk is skipped and
			// the commander is placed straight on the goal.
			if (!_adventureFacade.Teams.IsCurrentLocal && path.All(x => _fogRenderer.GetFog(x.point.x, x.point.y) != 255))
			{
				_controller.SetTilePosition(_goalPoint, updateDirection: true);
				_stateHandler.RevertToIdle();
				return;
			}

			_previousAnimationName = null;
			PlayAnimation(_lookup.LatestLookDirection);
			// Footstep sounds and ground effects come from animator events; HandleExit removes
			// this same handler.
			_controller.Animator.OnEventTrigger += HandleAnimatorEvent;
			var points  = new List<Unity.Mathematics.float3>();
			for (var i = 0; i < path.Count; i++)
			{
				var p   = path[i].point;
				points.Add(_converter.PointToWorld(p));
			};


			_spline            = new CatmullRomSpline3D(points, 8f);
			_timePassed        = 0f;
			_previousAnimationName = null;

			if(!_tutorialManager.HasBeenShown(SongsOfConquest.TutorialType.UnclaimedTown) &&
				_adventureFacade.Teams.IsCurrentLocal)
			{
				_unclaimedTownsToCheckForTutorial = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<SongsOfConquest.Common.Entities.Adventure.IHasBuildSitesComponent>()
														.Where(me => _adventureFacade.MapEntities.IsOwnedByNeutralTeam(me.Id)).ToArray();
			}
			else
			{
				_unclaimedTownsToCheckForTutorial = Array.Empty<SongsOfConquest.Common.Entities.IMapEntity>();
			}
			_controller.PostSoundEvent("MoveStart", _lookup.WorldTransform.MonoTransform.gameObject);
		}

		public override void HandleUpdate()
		{
			if (_spline == null)
			{
				throw new NullReferenceException("Catmull-Rom spline not initialized");
			}
			if(_pausedForTutorial)
			{
				return;
			}

			// Progress is normalized to 0..1. Example: speed 4, spline length 20 and a 0.05 s
			// frame give 4*0.05/20 = 0.01 per frame, about 5 seconds for the whole path.
			_timePassed          += _time.DeltaTime * _speed / _spline.Value.length;
			float time            = Mathf.Min(1f, _timePassed);
			var   progressInSpace = _spline.Value.Evaluate(time);
			var dir = _spline.Value.GetDirection(time);

			PlayAnimation(dir);
			// _currentLookDir was just refreshed by PlayAnimation from the spline direction.
			_controller.SetWorldPosition(progressInSpace, _currentLookDir, true);

			var currentTilePosition = _lookup.TilePosition;
			if (_lastPoint != currentTilePosition)
			{
				// Reports the old and new tile whenever the commander's tile changes, which can be
				// several frames apart.
				_commanderMovementDetector.SignalCommanderStepped(_lookup.CommanderState.Id, _lastPoint, currentTilePosition);
				_lastPoint = currentTilePosition;
			}
			foreach(var town in _unclaimedTownsToCheckForTutorial)
			{
				// Only the first listed town within distance 4 is considered, because of the break
				// below.
				if(_adventureFacade.Level.Distance(_lookup.TilePosition, town.Position) <= 4f)
				{
					if(!_pausedForTutorial && !_tutorialManager.HasBeenShown(SongsOfConquest.TutorialType.UnclaimedTown))
					{
						_pausedForTutorial = true;
						_controller.PlayAnimation("Idle");
						_previousAnimationName = "Idle";
						// The command waiter also holds commands until the tutorial finishes, and
						// the callback resumes the walk.
						var a = _tutorialManager.ShowTutorial(SongsOfConquest.TutorialType.UnclaimedTown, false);
						_commandWaiter.Wait(a, GetType().Name, float.MaxValue);
						a.Wait(() => _pausedForTutorial = false);
					}
					break;
				}
			}
			// Once progress reaches 1, the commander is snapped onto the exact goal tile and the
			// handler reverts to idle.
			if (time >= 1)
			{
				_controller.SetTilePosition(_goalPoint, updateDirection: true);
				_stateHandler.RevertToIdle();
				return;
			}
		}

		public override void HandleExit()
		{
			// Plays a last-step sound on the local turn when the commander has no reachable
			// neighbour left.
			if (_adventureFacade.Teams.IsCurrentLocal && !_adventureFacade.Level.HasReachableNeighbour(_lookup.CommanderState))
				_soundManager.PostEvent("Adventure_Movement_LastStep");
			_controller.Animator.OnEventTrigger -= HandleAnimatorEvent;
			// The field is cleared before completion, so this state no longer holds the finished
			// Async.
			var movementAsync = _movementAsync;
			_movementAsync = null;

			if(_lookup.TilePosition != _goalPoint)
			{
				// Force it if we're finishing prematurely due to something else
				_controller.SetTilePosition(_goalPoint, updateDirection: true);
			}
			_controller.PostSoundEvent("MoveStop", _lookup.WorldTransform.MonoTransform.gameObject);
			movementAsync?.Complete();
		}

		private void HandleAnimatorEvent(string eventName)
		{
			// The ground-type switch is set before posting the event, so the sound matches the
			// tile under the commander.
			var soundKey = _adventureFacade.Level.GetGroundSoundKey(_lookup.TilePosition);
			_controller.SetSwitch("GroundType", soundKey, _lookup.WorldTransform.MonoTransform.gameObject);
			_controller.PostSoundEvent(eventName, _lookup.WorldTransform.MonoTransform.gameObject);

			var effectKey = _adventureFacade.Level.GetGroundSpecialEffectKey(_lookup.TilePosition);
			var direction = _lookup.LatestLookDirection.x;
			// A zero horizontal look component falls back to a value from
			// UnityEngine.Random.Range.
			if (direction == 0) direction = UnityEngine.Random.Range(-1, 1);
			var lookAtCamera = direction >= 0;
			_effectManager.Apply((ushort)_groundMappings.GetAdventureEffect(effectKey), _lookup, lookAtCamera);
		}

		/// <summary>
		/// Starts a new clip only when the chosen name changes, but updates the look direction on
		/// every call.
		/// </summary>
		private void PlayAnimation(Vector3 moveDirection)
		{
			string animationName = GetMoveAnimationName(moveDirection);
			if (animationName != _previousAnimationName)
			{
				_controller.PlayAnimation(animationName);
				_previousAnimationName = animationName;
			}
			_currentLookDir = GetLookDirection(moveDirection);
		}

		/// <summary>
		/// The angle is measured from forward around the up axis. For example, 22.5–157.5 degrees
		/// (90 → left) and 202.5–337.5 degrees give a sideways vector. Near-forward and
		/// near-backward angles give Vector3.zero.
		/// </summary>
		private Vector3 GetLookDirection(Vector3 moveDirection)
		{
			Vector3 result        = Vector3.zero;
			float   moveDirection360 = MathExtensions.Get360Angle(Vector3.forward, moveDirection, Vector3.up);
			if (moveDirection360 is >= 22.5f and < 157.5f)
			{
				result = Vector3.left;
			}else if (moveDirection360 is >= 202.5f and < 337.5f)
			{
				result = Vector3.right;
			}
			return result;
		}

		private string GetMoveAnimationName(Vector3 moveDirection)
		{
			// MoveUp is the default for angles below 22.5 or from 337.5. For example, 180 degrees
			// falls in 157.5–202.5 and selects MoveDown.
			string animationName        = MoveUpAnimationName;
			float  moveDirection360     = MathExtensions.Get360Angle(Vector3.forward, moveDirection, Vector3.up);
			if (moveDirection360 is >= 22.5f and < 157.5f)
			{
				animationName = MoveRightAnimationName;
			}
			else if (moveDirection360 is >= 157.5f and < 202.5f)
			{
				animationName = MoveDownAnimationName;
			}
			else if (moveDirection360 is >= 202.5f and < 337.5f)
			{
				animationName = MoveLeftAnimationName;
			}
			
			return animationName;
		}
	}
}
