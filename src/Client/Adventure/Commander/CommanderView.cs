/*
 * Presents one commander on the adventure map. SetCommander binds the game state and definition,
 * SetCommanderVisuals binds the sprite, nodes, selection marker and raycaster, and ClearCommander
 * releases them so the view can be reused. SetCommander must run first, because
 * SetCommanderVisuals reads the state's position and the spawn direction it captured. Tile and
 * world positions are kept in step through the cartography converter. Horizontal movement flips
 * the sprite and writes the facing back into the commander state. Selection toggles the marker and
 * the hover collider. Sound, outline and effect requests are forwarded to the sound manager, the
 * outline helper and subscribers.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Selection;
using Fennelia.Sound;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    public class CommanderView : ICommanderViewLookup, ISpecialEffectTarget, ICommanderViewController, IOutlineable
    {
        public string AudioIdentifier { get { return _commanderDef.UniqueName; } }
        public Vector3 LatestLookDirection { get; private set; }
        public Action OnNewCommanderSet { get; set; }
        public Vector3 WorldPosition { get { return CurrentWorldPosition; } }
        public ITransform WorldTransform { get { return _settings.WorldTransform; } }

        public ICommanderState CommanderState
        {
            get
            {
                return _commanderState;
            }
        }

        /// <summary>
        /// True only once both SetCommander and SetCommanderVisuals have run. ClearCommander makes
        /// it false again.
        /// </summary>
        public bool HasCommanderSet
        { 
            get { return _commanderState != null && _spriteAnimator != null; }
        }

        public PathNode[] LastMovementPath
        {
            get
            {
                return _lastMovementPath;
            }
        }

        public Vector2Int TilePosition
        {
            get
            {
                return _currentTilePosition;
            }
        }

        public CommanderUsageType Usage
        {
            get
            {
                return _commanderUsage;
            }
        }

        /// <summary>
        /// Returns an empty Bounds, with zero size at the origin, when there is no raycaster or it
        /// reports no collider bounds.
        /// </summary>
        public Bounds ColliderBounds
        {
            get
            {
                if(_objectRaycasterBehavior != null)
                {
                    if(_objectRaycasterBehavior.ColliderBounds.HasValue)
                    {
                        return _objectRaycasterBehavior.ColliderBounds.Value;
                    }                    
                }

                return new Bounds();
            }
        }

        public ICharacterNodes CharacterNodes
        {
            get { return _nodes; }
        }
        
        public int TargetId { get; }
        public int EffectTeamId { get; set; }
        public Action<Color> OnSetOutline { get; set; }
        public Action OnClearedOutline { get; set; }


        private Settings _settings;
        private IClientAdventureFacade _facade;
        private readonly ICartographyConverter _converter;
        private ICommanderState _commanderState;
        private ISpriteAnimator _spriteAnimator;
        private ICommanderDefinition _commanderDef;
        private ISoundManager _soundManager;
        private ICommanderViewStateHandler _stateHandler;
        private readonly IClientSettings _clientSettings;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IFrameRateManager _frameRateManager;
        private CommanderUsageType _commanderUsage;
        private Vector2Int _currentTilePosition;
        private string _currentAnimationName;
        private PathNode[] _lastMovementPath = null;
        private CommanderViewStateType _latestViewState;
        private bool _isDirty;
        private ICharacterNodes _nodes;
        private ICommanderViewSelectionMarker _selectionMarker;
        private ObjectRaycasterBehavior _objectRaycasterBehavior;
        /// <summary>
        /// Captured in SetCommander because the first placement in SetCommanderVisuals computes a
        /// direction from the sentinel tile and can overwrite the state's facing. This saved value
        /// is applied again right after that placement.
        /// </summary>
        private ArtworkDirection _spawnArtworkDirection;

        [Inject]
        public CommanderView(Settings settings, IClientAdventureFacade facade, ICartographyConverter converter, ISoundManager soundManager, ICommanderViewStateHandler stateHandler, IClientSettings clientSettings, ISelectionHandler selectionHandler, IFrameRateManager frameRateManager)
        {
            _settings = settings;
            _facade = facade;
            _converter = converter;
            _soundManager = soundManager;
            
            _stateHandler = stateHandler;
            _clientSettings = clientSettings;
            _selectionHandler = selectionHandler;
            _frameRateManager = frameRateManager;
        }

        public void SetCommander(ICommanderState commanderState, ICommanderDefinition commanderDef, CommanderUsageType commanderUsage)
        {
            _commanderState = commanderState;
            _commanderDef = commanderDef;
            _commanderUsage = commanderUsage;
            _spawnArtworkDirection = _commanderState.ArtworkDirection;
        }

        public void SetCommanderVisuals(ISpriteAnimator spriteAnimator, ICharacterNodes nodes, ICommanderViewSelectionMarker selectionMarker, ObjectRaycasterBehavior objectRaycasterBehavior)
        {
            _selectionMarker = selectionMarker;
            // Only the animator is required. The marker, nodes and raycaster may be null, and the
            // members that use them check for null.
            _spriteAnimator = spriteAnimator ?? throw new ArgumentNullException(nameof(spriteAnimator));
            _nodes = nodes;
            _objectRaycasterBehavior = objectRaycasterBehavior;
            
            _currentAnimationName = string.Empty;
            // This sentinel tile never equals a real position, so the equality early-out in
            // SetTilePosition cannot skip the first placement.
            _currentTilePosition = new Vector2Int(int.MaxValue, int.MaxValue);
            SetTilePosition(_commanderState.Position, updateDirection: false);
            OnNewCommanderSet?.SafeInvoke();
            SetLookDirection(_spawnArtworkDirection);

            // Restores the selected look when this commander was already selected before its
            // visuals were created.
            if (_selectionHandler.SelectedCommander != null && _selectionHandler.SelectedCommander.Id == _commanderState.Id)
            {
                Select();
            }
        }

        /// <summary>
        /// Reverts to idle before dropping the references. The marker, nodes, raycaster and tile
        /// position are kept, so HasCommanderSet becomes false but the transform stays where it
        /// was.
        /// </summary>
        public void ClearCommander()
        {
            if (_latestViewState != CommanderViewStateType.Idle)
            {
                _stateHandler.RevertToIdle();
            }
            
            _commanderState = null;
            _spriteAnimator = null;
            _commanderDef = null;
        }

        public void SetTilePosition(Vector2Int tilePosition, bool updateDirection)
        {
            // Moving to the tile the view is already on does nothing. Smooth movement between
            // tiles goes through SetWorldPosition directly.
            if (tilePosition == _currentTilePosition)
            {
                return;
            }

            var oldTile = _currentTilePosition;
            var worldPos = _converter.PointToWorld(tilePosition.ToInt2());
            // The facing comes from the difference between the new tile and the old one.
            SetWorldPosition(worldPos, lookDirection: tilePosition.ToVector3() - oldTile.ToVector3(), updateDirection);
        }

        public void SetWorldPosition(Vector3 worldPosition, Vector3 lookDirection, bool updateDirection)
        {

            // Moves shorter than 0.1 keep the current facing. Only the sign of x matters, so a
            // longer move with x equal to 0 faces Left.
            if (lookDirection.magnitude > 0.1f)
            {
                SetLookDirection(lookDirection.x > 0 ? ArtworkDirection.Right : ArtworkDirection.Left);
            }

            LatestLookDirection = lookDirection;

            // Offsets depth by column. Rounded x modulo 3 gives 0, 1 or 2, which becomes -0.025, 0
            // or +0.025 on z. For example, x 7.4 rounds to 7, gives remainder 1 and no offset,
            // while x 8 gets +0.025. Negative x gives C#'s negative remainders, so x -1 shifts z
            // by -0.05.
            var xDepthDistance = (Mathf.Round(worldPosition.x) % 3 - 1) * 0.025f;
            worldPosition.z +=  xDepthDistance;
            _settings.WorldTransform.Position = worldPosition;
            // The tile is read back from the offset world position, so the stored tile matches
            // where the transform actually sits.
            var tilePositionT = _converter.WorldToPoint(worldPosition);
            _currentTilePosition = tilePositionT.ToVector2Int();
            _frameRateManager.RequestHigherFrameRate();
        }

        public void SetLastMovementPath(PathNode[] path)
        {
            _lastMovementPath = path;
        }

        public void PlayAnimation(string animationName)
        {
            ChangeAnimation(animationName);
        }

        private void ChangeAnimation(string animationName)
        {
            // The name is recorded even when the animator lacks that clip, so asking for the same
            // missing clip again is skipped. SetCommanderVisuals resets the name to empty so the
            // first request plays.
            if (_currentAnimationName != animationName)
            {
                _currentAnimationName = animationName;

                if ((_spriteAnimator != null) && _spriteAnimator.Has(animationName))
                {
                    _spriteAnimator.Play(animationName);
                }
            }
        }

        private void SetLookDirection(ArtworkDirection direction)
        {
            // Writes the facing into the shared commander state, so a commander must be set. The
            // sprite shows Right by flipping on X.
            _commanderState.ArtworkDirection = direction;
            if (_spriteAnimator != null)
            {
                _spriteAnimator.FlipX = direction == ArtworkDirection.Right;
            }
        }
        public ISpriteAnimator Animator
        {
            get
            {
                return _spriteAnimator;
            }
        }
        
        /// <returns>Returns true if the sprite animator is visible</returns>
        public bool IsVisible 
        {
            get
            {
                // Requires visuals to be set. After ClearCommander the animator is null.
                return _spriteAnimator.Visible;
            }
        }

        public Vector3 CurrentWorldPosition
        {
            get 
            {
                return _settings.WorldTransform.Position;
            }
        }
        
        public CommanderViewStateType LatestViewState { get { return _latestViewState; } }
        public ICommanderDefinition Definition { get { return _commanderDef; } }

        public void SetLatestViewState(CommanderViewStateType latestViewState)
        {
            _latestViewState = latestViewState;
        }

        public IEventController PostSoundEvent(string key, GameObject gameObject)
        {
            // The audio key comes from the definition, so this needs a commander set. A null game
            // object posts the event without an emitter.
            var fullKey = Definition.CreateAudioKey(key);

            if(gameObject != null)
            {
                return _soundManager.PostEvent(fullKey, gameObject);
            }
            else
            {
                return _soundManager.PostEvent(fullKey);
            }
        }

        public void SetSwitch(string groupName, string key, GameObject gameObject)
        {
            _soundManager.SetSwitch(groupName, key, gameObject);
        }
        
        public void SetAsIdle()
        {
            _stateHandler.ChangeState(CommanderViewStateType.Idle);
        }

        public void Select()
        {
            if (_facade.Teams.IsCurrentLocal && !_clientSettings.Debug.DisableAdventureHoverIndicators)
            {
                // A commander counts as tired after one full move. The marker is active if it is
                // not tired or it can still reach a neighbouring tile.
                var isCommanderTired = _commanderState.MovesTaken >= 1f;
                var hasReachableNeighbour = _facade.Level.HasReachableNeighbour(_commanderState);

                var actionEnabled = !isCommanderTired || hasReachableNeighbour;
                // With less than one move left, neighbouring entities decide instead. Each one
                // found replaces the result, and the loop stops at the first that can be moved to
                // and interacted with. If no neighbour holds an entity, the earlier result stands.
                if (_commanderState.MovesLeft < 1f)
                {
                    foreach (var neighbourPoint in _commanderState.Position.GetNeighbourPoints())
                    {
                        var neighborEntity = _facade.MapEntities.GetAt(_commanderState.TeamId, neighbourPoint);
                        if (neighborEntity != null)
                        {
                            actionEnabled = _facade.Level.CanMoveToAndInteract(neighborEntity.Id, _commanderState.Id);
                            if (actionEnabled)
                            {
                                break;
                            }
                        }
                    }
                }

                _selectionMarker?.SetSelected(actionEnabled);
            }

            // This is done to make it easier to for the mouse to hover things behind the commander
            var colliderDisabler = _settings.WorldTransform.MonoTransform.GetComponentInChildren<IObjectRaycasterBehavior>(true);
            // The search includes inactive children. With no raycaster child there is nothing to
            // disable.
            colliderDisabler?.SetCollider(false);
        }

        public void Deselect()
        {
            // Turns back on the collider that Select disabled, then clears the marker if one is
            // present.
            var colliderEnabler = _settings.WorldTransform.MonoTransform.GetComponentInChildren<IObjectRaycasterBehavior>(true);
            colliderEnabler?.SetCollider(true);

            _selectionMarker?.ClearSelection();
        }

        /// <summary>
        /// Applies the outline to the whole world transform, then notifies subscribers with the
        /// same colour.
        /// </summary>
        public void SetOutline(Color color)
        {
            OutlineHelper.SetOutline(_settings.WorldTransform.MonoTransform, color);
            OnSetOutline?.Invoke(color);
        }

        public void ClearOutline()
        {
            OutlineHelper.ClearOutline(_settings.WorldTransform.MonoTransform);
            OnClearedOutline?.Invoke();
        }
        
        /// <summary>
        /// Holds the world transform that both the WorldTransform property and the position code
        /// read and write.
        /// </summary>
        public class Settings
        {
            public ITransform WorldTransform;
        }

        
    }


}
