/*
 * Shows one battle troop on screen: it holds the troop state, sprite animator and unit
 * definitions, turns hex cells into world positions, flips the sprite to face left or right, plays
 * animations whose sounds are timed to animation triggers, and eases the sprite aside when troops
 * crowd together. It also turns battle-facade restriction, new-round and step events for its troop
 * into its own callbacks. The view is pooled and reused, so SetTroop must run before AddListeners,
 * and RemoveListeners must run before ClearTroop, because both listener methods read the troop
 * state. Most members read the troop or animator without a null check, so they work only while a
 * troop is set, the window that IsEnabled reports.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Sound;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Fennelia.Selection;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Settings;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopView : IBattleTroopView, IOutlineable, ISpecialEffectTarget
    {
        /// <summary>
        /// Built by the installer from scene transforms: WorldTransform moves the whole troop
        /// across the battlefield, and ContainerTransform is the parent of the unit prefab, the
        /// object that UpdateOffset nudges.
        /// </summary>
        public class Settings
        {
            public ITransform WorldTransform;
            public ITransform ContainerTransform;
        }

        public DiContainer Container => _container;
        public IBattleViewManager ViewManager => _viewManager;

        public Action OnNewTroopSet { get; set; }
        public Action OnRestrictionAdded { get; set; }
        public Action OnRestrictionRemoved { get; set; }
        public Action OnNewRound { get; set; }

        public ITransform ContainerTransform => _settings.ContainerTransform;
        public List<Vector2Int> LastMovementPath => _lastMovementPath;
        public Vector2Int HexPosition => _currentHexPosition;
        public Vector3 WorldPosition => _settings.WorldTransform.Position;
        public ITransform WorldTransform => _settings.WorldTransform;
        public IAudioUnitDefinition AudioDefinition => _audioUnitDefinition;
        public IVisualUnitDefinition VisualDefinition => _visualUnitDefinition;
        /// <summary>
        /// True only between SetTroop and ClearTroop; the event handlers check it so that events
        /// reaching a pooled view with no troop are ignored.
        /// </summary>
        public bool IsEnabled => _battleTroop != null && _spriteAnimator != null;
        /// <summary>
        /// Reads the troop's team with no null check, so it can only be used while a troop is set.
        /// </summary>
        public bool IsAiControlled => _battleFacade.Teams.Get(_battleTroop.TeamId).AiMode != SongsOfConquest.Common.Ai.AiMode.Off;
        public IBattleTroopState TroopState => _battleTroop;
        public int LastAttackerTroopId => _lastAttackerTroopId;
        public bool LastDamageResultIsForMapEntity => _lastDamageIsForMapEntity;
        public DamageResult LastDamageResult => _lastDamageResult;
        public BattleTroopViewStateType LatestViewState => _latestViewState;
        public Action<BattleTroopViewStateType, BattleTroopViewStateType> OnViewStateChanged { get; set; }
        public ICharacterNodes CharacterNodes => _nodes;

        /// <summary>
        /// Forwards to whichever animator is current, so handlers attached here belong to that
        /// animator and do not carry over when SetTroop installs another.
        /// </summary>
        public Action OnAnimationComplete
        {
            get => _spriteAnimator.OnComplete;
            set => _spriteAnimator.OnComplete = value;
        }

        public Action OnAnimationTrigger
        {
            get => _spriteAnimator.OnTrigger;
            set => _spriteAnimator.OnTrigger = value;
        }

        public string CurrentAnimationName => _spriteAnimator.CurrentClipName;
        public ISpriteAnimator Animator => _spriteAnimator;

        private readonly IClientSettings _clientSettings;
        private readonly IBattleTroopMovementDetector _movementDetector;
        private readonly IFrameRateManager _frameRateManager;

        private IBattleTroopState _battleTroop;
        private ISpriteAnimator _spriteAnimator;
        private IAudioUnitDefinition _audioUnitDefinition;
        private IVisualUnitDefinition _visualUnitDefinition;
        private ISoundManager _soundManager;
        private Settings _settings;
        private ICartographyConverter _converter;
        private IClientBattleFacade _battleFacade;
        private Vector2Int _currentHexPosition;
        private bool _isLookingRight;
        private List<Vector2Int> _lastMovementPath;
        /// <summary>
        /// Sound keys queued for the running animation; HandleAnimationTrigger posts them at each
        /// trigger until a different animation starts.
        /// </summary>
        private List<string> _animationSounds = new List<string>();
        private int _lastAttackerTroopId;
        private DamageResult _lastDamageResult;
        private bool _lastDamageIsForMapEntity;
        private BattleTroopViewStateType _latestViewState;
        private IBattleViewManager _viewManager;
        private ICharacterNodes _nodes;
        /// <summary>
        /// Starts at -1, SetTroop sets it to the troop's team, and the EffectTeamId setter can
        /// override it afterwards.
        /// </summary>
        private int _effectTeamId = -1;
        private DiContainer _container;
        private IMapEntityViewManager _mapEntityViewManager;

        public BattleTroopView(Settings settings,
                               ICartographyConverter converter,
                               IClientBattleFacade battleFacade,
                               ISoundManager soundManager,
                               DiContainer container,
                               IMapEntityViewManager mapEntityViewManager,
                               IClientSettings clientSettings,
                               IBattleTroopMovementDetector movementDetector,
                               IFrameRateManager frameRateManager)
        {
            _settings = settings;
            _converter = converter;
            _battleFacade = battleFacade;
            _soundManager = soundManager;
            _container = container;
            _mapEntityViewManager = mapEntityViewManager;
            _clientSettings = clientSettings;
            _movementDetector = movementDetector;
            _frameRateManager = frameRateManager;
        }

        public void SetTroop(IBattleTroopState battleTroop,
                             ISpriteAnimator spriteAnimator,
                             IAudioUnitDefinition audioUnitDefinition,
                             IVisualUnitDefinition visualUnitDefinition,
                             Vector2Int MapSize,
                             IBattleViewManager viewManager,
                             ICharacterNodes nodes)
        {
            _battleTroop = battleTroop;
            _spriteAnimator = spriteAnimator;
            _audioUnitDefinition = audioUnitDefinition;
            _visualUnitDefinition = visualUnitDefinition;
            // Attackers start out facing right and defenders facing left.
            _isLookingRight = _battleTroop.TeamId == _battleFacade.Teams.AttackingTeam.Id;
            // Seeds the current cell off the map, left of it for attackers and right of it for
            // defenders, so the SetHexPosition call below never returns early on equality and the
            // first move points into the map from the side the team faces.
            _currentHexPosition = _isLookingRight ? new Vector2Int(-1, -1) : new Vector2Int(MapSize.x + 10, MapSize.y);
            _viewManager = viewManager;
            _nodes = nodes;
            _effectTeamId = battleTroop.TeamId;

            SetHexPosition(_battleTroop.Position);

            // When troops are not forced to share one facing, each troop turns toward its nearest
            // enemy by level distance; on a tie the first enemy found wins because the comparison
            // is strict.
            if (!_clientSettings.EnableBattleTroopFacingSameDirection)
            {
                var enemies = _battleFacade.Troops.GetAllEnemiesOf(battleTroop.TeamId);
                IBattleTroopState closestTroop = null;
                int closestDistance = int.MaxValue;

                foreach (var enemy in enemies)
                {
                    var distance = _battleFacade.Level.Distance(battleTroop.Position, enemy.Position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestTroop = enemy;
                    }
                }

                if (closestTroop != null)
                {
                    FaceTroop(closestTroop.Id);
                }
                else
                {
                    // default to the direction if no enemies are found
                    Look(_battleTroop.TeamId == _battleFacade.Teams.AttackingTeam.Id);
                }
            }

            // Queued trigger sounds play through this handler; ClearTroop unsubscribes it before
            // the animator is dropped.
            _spriteAnimator.OnTrigger += HandleAnimationTrigger;

            // Larger units get a more negative z offset: 0 for Small, -0.16 for Medium and -0.33
            // for Large. Any other OffsetType throws, so each new value needs its own case here.
            switch (visualUnitDefinition.OffsetType)
            {
                case VisualUnitOffsetType.Small:
                    _spriteAnimator.Offset = new Vector3(0f, 0f, 0f);
                    break;
                case VisualUnitOffsetType.Medium:
                    _spriteAnimator.Offset = new Vector3(0f, 0f, -0.16f);
                    break;
                case VisualUnitOffsetType.Large:
                    _spriteAnimator.Offset = new Vector3(0f, 0f, -0.33f);
                    break;
                default:
                    throw new NotImplementedException($"Missing implementation for {visualUnitDefinition.OffsetType}");
            }

            // Listeners run only after position, facing, trigger handling and offset are all set
            // up.
            OnNewTroopSet.SafeInvoke();
        }

        /// <summary>
        /// Clears only the troop, the animator and the audio definition, which is enough to make
        /// IsEnabled false; the visual definition, view manager and nodes stay set until the next
        /// SetTroop.
        /// </summary>
        public void ClearTroop()
        {
            if (_spriteAnimator != null)
            {
                _spriteAnimator.OnTrigger -= HandleAnimationTrigger;
            }

            _battleTroop = null;
            _spriteAnimator = null;
            _audioUnitDefinition = null;
        }

        /// <summary>
        /// Needs a troop already set, because it subscribes to that troop's position changes.
        /// </summary>
        public void AddListeners()
        {
            _battleFacade.Commands.OnRestrictionAdded += HandleRestrictionAdded;
            _battleFacade.Commands.OnRestrictionRemoved += HandleRestrictionRemoved;
            _battleFacade.Commands.OnNewRound += HandleNewRound;

            _battleTroop.OnPositionChanged += HandlePositionChanged;
        }

        /// <summary>
        /// Must run before ClearTroop, since it unsubscribes from the troop that ClearTroop nulls.
        /// </summary>
        public void RemoveListeners()
        {
            _battleFacade.Commands.OnRestrictionAdded -= HandleRestrictionAdded;
            _battleFacade.Commands.OnRestrictionRemoved -= HandleRestrictionRemoved;
            _battleFacade.Commands.OnNewRound -= HandleNewRound;

            _battleTroop.OnPositionChanged -= HandlePositionChanged;
        }

        private void HandleRestrictionRemoved(int troopId)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (_battleTroop.Id == troopId)
            {
                OnRestrictionRemoved.SafeInvoke();
            }
        }

        /// <summary>
        /// Has no IsEnabled check; it depends on RemoveListeners detaching it before the troop is
        /// cleared.
        /// </summary>
        private void HandlePositionChanged(Vector2Int fromPosition, Vector2Int toPosition)
        {
            // delegate further processing to an appropriate class
            _movementDetector.SignalTroopStepped(_battleTroop.Id, fromPosition, toPosition);
        }

        public bool IsLookingRight => _isLookingRight;

        /// <summary>
        /// Acts only when all troops are set to share a facing, and then restores the team default:
        /// attackers look right.
        /// </summary>
        public void ResetLookDirection()
        {
            if (IsEnabled && _battleFacade.IsBattleActive && _clientSettings.EnableBattleTroopFacingSameDirection)
            {
                Look(_battleTroop.TeamId == _battleFacade.Teams.AttackingTeam.Id);
            }
        }

        /// <summary>
        /// The facing follows the sign of lookDirection.x, so a zero or negative x looks left. The
        /// position is snapped to whole pixels before it is applied.
        /// </summary>
        public void SetWorldPosition(Vector3 worldPosition, Vector3 lookDirection)
        {
            Look(lookDirection.x > 0);
            _settings.WorldTransform.Position = DisplayInformation.MakePixelPerfect(worldPosition);
            _frameRateManager.RequestHigherFrameRate();
        }

        public Vector3 GetWorldPosition()
        {
            return _settings.WorldTransform.Position;
        }

        /// <summary>
        /// Returns early for the current cell, so repeated calls keep the facing. The facing comes
        /// from the difference between the hex cells, not from world coordinates.
        /// </summary>
        public void SetHexPosition(Vector2Int newPosition)
        {
            if (newPosition == _currentHexPosition)
            {
                return;
            }

            var previousPosition = _currentHexPosition;
            var converted = _converter.PointToWorld(new int2(newPosition.x, newPosition.y));
            _currentHexPosition = newPosition;

            SetWorldPosition(converted, newPosition.ToVector3() - previousPosition.ToVector3());
        }

        /// <summary>
        /// FlipX true means facing right; both values are set together so IsLookingRight matches
        /// the sprite.
        /// </summary>
        public void Look(bool right)
        {
            _isLookingRight = right;
            _spriteAnimator.FlipX = _isLookingRight;
        }

        /// <summary>
        /// Compares world x only. A missing view or an equal x leaves the facing unchanged, so a
        /// troop directly above or below keeps its current direction.
        /// </summary>
        public void FaceTroop(int troopId)
        {
            var targetView = _viewManager.GetTroopView(troopId);
            if (targetView == null || WorldPosition.x == targetView.WorldPosition.x)
            {
                return;
            }

            _isLookingRight = WorldPosition.x < targetView.WorldPosition.x;
            _spriteAnimator.FlipX = _isLookingRight;
        }

        /// <summary>
        /// Works like FaceTroop but against a map entity's world transform, returning early when no
        /// view is registered for the id.
        /// </summary>
        public void FaceMapEntity(int mapEntityId)
        {
            if (!_mapEntityViewManager.HasView(mapEntityId))
            {
                return;
            }

            var view = _mapEntityViewManager.GetView(mapEntityId);
            if (view == null || WorldPosition.x == view.WorldTransform.Position.x)
            {
                return;
            }

            _isLookingRight = WorldPosition.x < view.WorldTransform.Position.x;
            _spriteAnimator.FlipX = _isLookingRight;
        }

        public void SetLastAttackerTroopId(int lastAttackerTroopId)
        {
            _lastAttackerTroopId = lastAttackerTroopId;
        }

        public void SetLastMovementPath(List<Vector2Int> path)
        {
            _lastMovementPath = path;
        }

        public void SetLastDamageResult(bool damageIsForMapEntity, DamageResult damageResult)
        {
            _lastDamageIsForMapEntity = damageIsForMapEntity;
            _lastDamageResult = damageResult;
        }

        /// <summary>
        /// The callback gets the previous state first and the latest second, the reverse of this
        /// method's parameter order.
        /// </summary>
        public void SetLatestViewState(BattleTroopViewStateType latestViewState, BattleTroopViewStateType previousViewState)
        {
            _latestViewState = latestViewState;
            OnViewStateChanged?.Invoke(previousViewState, latestViewState);
        }

        public bool HasAnimation(string animationName)
        {
            return _spriteAnimator.Has(animationName);
        }

        /// <summary>
        /// Passes an empty sound list, so the sounds queued for the animation are simply cleared.
        /// </summary>
        public void PlayAnimation(string animationName)
        {
            ChangeAnimation(animationName);
        }

        public void PlayAnimation(string animationName, params string[] triggerSoundKeys)
        {
            ChangeAnimation(animationName, triggerSoundKeys);
        }

        /// <summary>
        /// A null or empty key posts nothing and returns null. Events are attached to the world
        /// object, so the sound follows the troop.
        /// </summary>
        public IEventController PlaySoundEvent(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return _soundManager.PostEvent(key, _settings.WorldTransform.MonoTransform.gameObject);
        }

        public void SetSoundSwitch(string groupKey, string switchValue)
        {
            _soundManager.SetSwitch(groupKey, switchValue, _settings.WorldTransform.MonoTransform.gameObject);
        }

        private void HandleRestrictionAdded(int troopId)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (_battleTroop.Id == troopId)
            {
                OnRestrictionAdded.SafeInvoke();
            }
        }

        private void HandleNewRound()
        {
            if (!IsEnabled)
            {
                return;
            }

            OnNewRound?.Invoke();
        }

        /// <summary>
        /// Returns the first restriction, in list order, whose ToString() names an animation the
        /// animator has. When none match it returns false with Reloading in the out value, so
        /// callers must check the return value and not the out value.
        /// </summary>
        public bool GetRestrictionWithAnimation(out BattleTroopRestriction restrictionWithAnimation)
        {
            IList<BattleTroopRestriction> restrictions = TroopState.Restrictions;

            if (restrictions.Count > 0)
            {
                for (int i = 0; i < restrictions.Count; i++)
                {
                    BattleTroopRestriction restriction = restrictions[i];
                    if (HasAnimation(restriction.ToString()))
                    {
                        restrictionWithAnimation = restriction;
                        return true;
                    }
                }
            }

            restrictionWithAnimation = BattleTroopRestriction.Reloading;
            return false;
        }

        /// <summary>
        /// Requesting the animation that is already playing does nothing, so its queued sounds stay
        /// armed and are not cleared or posted again. Null sound keys are skipped.
        /// </summary>
        private void ChangeAnimation(string animationName, params string[] triggerSounds)
        {
            if (CurrentAnimationName != animationName)
            {
                _animationSounds.Clear();

                if (triggerSounds != null)
                {
                    foreach (string triggerSound in triggerSounds)
                    {
                        if (triggerSound != null)
                        {
                            SyncSoundWithAnimation(animationName, triggerSound);
                        }
                    }
                }

                _spriteAnimator.Play(animationName);
            }
        }

        /// <summary>
        /// An animation with no trigger frames could never post a queued sound, so its sound plays
        /// at once instead.
        /// </summary>
        private void SyncSoundWithAnimation(string animationName, string triggerSoundKey)
        {
            if (_spriteAnimator.GetNumberOfTriggers(animationName) == 0)
            {
                PlaySoundEvent(triggerSoundKey);
                return;
            }

            _animationSounds.Add(triggerSoundKey);
        }

        /// <summary>
        /// Every queued key is posted at each trigger, newest first; an animation with several
        /// triggers replays all of its keys at each one.
        /// </summary>
        private void HandleAnimationTrigger()
        {
            for (int i = _animationSounds.Count - 1; i >= 0; i--)
            {
                string soundKey = _animationSounds[i];
                PlaySoundEvent(soundKey);
            }
        }

        /// <summary>
        /// Eases the prefab container toward an offset from the facade for same-team troops near
        /// this cell; the facade's y goes into local z. Smaller units get a larger offset and move
        /// faster. For example, a Small unit with a raw offset of (1, 1) aims for (0.28, 0, 0.168),
        /// and with a deltaTime of 0.016 it covers 0.256 of the remaining gap in one call, since
        /// Lerp's fraction is deltaTime × 16. Dead troops keep their last offset.
        /// </summary>
        public void UpdateOffset()
        {
            if (!_battleTroop.GetIsAlive())
            {
                return;
            }

            var modifier = 1f;
            var dampening = 1f;

            switch (_visualUnitDefinition.OffsetType)
            {
                case VisualUnitOffsetType.Small:
                    modifier = 1.4f;
                    dampening = 16f;
                    break;
                case VisualUnitOffsetType.Medium:
                    modifier = 1.2f;
                    dampening = 13f;
                    break;
                case VisualUnitOffsetType.Large:
                    modifier = 1f;
                    dampening = 10f;
                    break;
            }

            var offset = _battleFacade.Troops.GetCloseTroopOffset(_battleTroop.TeamId, HexPosition);
            offset.x *= 0.2f * modifier;
            offset.y *= 0.12f * modifier;

            _settings.ContainerTransform.LocalPosition = Vector3.Lerp(_settings.ContainerTransform.LocalPosition,
                                                                      new Vector3(offset.x, 0, offset.y), Time.deltaTime * dampening);
        }

        public enum TroopMoveType
        {
            Walk,
            Teleport,
            Push
        }

        /// <summary>
        /// Stays Walk, the first enum value, until SetMoveType changes it.
        /// </summary>
        private TroopMoveType _moveType;

        public void SetMoveType(TroopMoveType moveType)
        {
            _moveType = moveType;
        }
        
        public TroopMoveType GetMoveType()
        {
            return _moveType;
        }

        public int TargetId => TroopState.Id;

        public int EffectTeamId
        {
            get => _effectTeamId;
            set => _effectTeamId = value;
        }

        public Action<Color> OnSetOutline { get; set; }
        public Action OnClearedOutline { get; set; }
        
        /// <summary>
        /// Applies the outline to the world object and then tells subscribers the colour;
        /// ClearOutline mirrors this.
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
        /// Looks up the raycaster under the world object on every call; the pool adds an
        /// ObjectRaycasterBehavior to each spawned unit prefab beneath it.
        /// </summary>
        public void EnableCollider()
        {
            _settings.WorldTransform.MonoTransform.GetComponentInChildren<IObjectRaycasterBehavior>().SetCollider(true);
        }

        public void DisableCollider()
        {
            _settings.WorldTransform.MonoTransform.GetComponentInChildren<IObjectRaycasterBehavior>().SetCollider(false);
        }
    }
}
