/*
 * Moves a battle troop's view along its last movement path. On entering it builds a Catmull-Rom
 * spline through the world positions of the path points, stretches the sprite vertically and
 * starts the walk animation and movement sound. Each update advances a normalized progress value
 * along the spline, then positions and orients the view. It reports each hex boundary crossed to
 * the movement detector, and after passing the end it snaps the troop to the goal hex and returns
 * it to idle. Animator events play ground-dependent sounds and effects. Exit restores the scale,
 * plays the stop sound and zone-of-control effects, and completes the Move waiter.
 */
namespace SongsOfConquest.Client.Battle
{
    using System;
    using System.Linq;
    using DG.Tweening;
    using Fennelia.Cartography;
    using Fennelia.Sound;
    using Fennelia.Utilities;
    using SongsOfConquest.Client.View.Animation;
    using SongsOfConquest.Client.View.Effects;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Server.Battle;
    using Unity.Mathematics;
    using UnityEngine;
    using VectorExtensions = global::VectorExtensions;

    public class MoveBattleTroopViewState : AbstractBattleTroopViewState
    {
        private IBattleTroopView _view;
        private IBattleTroopViewPuppet _puppet;
        private ICartographyConverter _converter;
        private IClientBattleFacade _battleFacade;
        private ITime _time;
        /// <summary>
        /// Only a default; HandleEnter replaces it from the visual definition before any movement
        /// happens.
        /// </summary>
        private float _speed = 8f;
        private IGroundSpecialEffectMappings _groundMappings;
        private IFactionLookup _factionLookup;
        private readonly IBattleTroopMovementDetector _movementDetector;
        private ISpecialEffectsManager _effectsManager;

        private CatmullRomSpline3D _spline;
        private Vector2Int _goalPoint;
        /// <summary>
        /// The hex occupied on the previous update, compared with the current hex to detect steps.
        /// </summary>
        private Vector2Int _lastPoint;
        /// <summary>
        /// The fraction of the spline covered, starting at 0; movement ends once it exceeds 1.
        /// </summary>
        private float _splineProgression;
        public override BattleTroopViewStateType StateToHandle => BattleTroopViewStateType.Move;
        private IEventController _moveStartedEventController;

        private bool _doMove;

        public MoveBattleTroopViewState(
            IBattleTroopView view, 
            IBattleTroopViewPuppet puppet,
            ICartographyConverter converter,
            IClientBattleFacade battleFacade,
            ITime time,
            ISpecialEffectsManager effectManager,
            IGroundSpecialEffectMappings groundMappings,
            IFactionLookup factionLookup,
            IBattleTroopMovementDetector movementDetector)
        {
            _view = view;
            _puppet = puppet;
            _converter = converter;
            _battleFacade = battleFacade;
            _time = time;
            _effectsManager = effectManager;
            _groundMappings = groundMappings;
            _factionLookup = factionLookup;
            _movementDetector = movementDetector;
            _lastPoint = view.HexPosition;
        }

        public override void HandleEnter()
        {
            // Resetting the spline keeps IsCreated false if this entry returns early. Exit and
            // animator events then play no walk effect for a move that never started.
            _spline = default(CatmullRomSpline3D);
            _moveStartedEventController = null;

            _view.Animator.OnEventTrigger += HandleAnimatorEvent;
            // The path is expected to hold at least one point, and its final point is the
            // destination.
            _goalPoint = _view.LastMovementPath[_view.LastMovementPath.Count - 1];
            
            // Skip movement if the troop is staying in the same position
            if (_goalPoint == _view.HexPosition)
            {
                _puppet.RevertToIdle(false);
                return;
            }

            var points = _view.LastMovementPath.Select(point =>
                _converter.PointToWorld(point.ToInt2(), -1)
            ).ToList();

            _view.WorldTransform.MonoTransform.DOScaleY(
                _view.VisualDefinition.MoveScale, _view.VisualDefinition.MoveScaleDuration);

            _doMove = true;
            if (_view.HasAnimation(@"Move") && _view.GetMoveType() == BattleTroopView.TroopMoveType.Walk)
            {
                _view.PlayAnimation(@"Move");
            }

            _spline = new CatmullRomSpline3D(points, 4f);
            _splineProgression = 0f;

            // Example: a MoveSpeed of 10 gives 7 world units per second.
            _speed = _view.VisualDefinition.MoveSpeed * 0.7f;

            _lastPoint = _view.HexPosition;

            if (!string.IsNullOrEmpty(_view.AudioDefinition.MovementStartedKey))
            {
                _moveStartedEventController = _view.PlaySoundEvent(_view.AudioDefinition.MovementStartedKey);
            }
        }

        public override void HandleUpdate()
        {
            if (_doMove)
            {
                // Progress grows by the distance covered divided by the spline length. At speed 7
                // on a 14-unit spline with a 0.02 s frame it grows by 0.01, so the move takes
                // about 2 seconds.
                _splineProgression += _time.DeltaTime * _speed / _spline.length;
                float3 pt = _spline.Evaluate(_splineProgression);

                // Walking troops face along the spline's tangent; other move types keep a flat
                // left or right facing.
                var direction = _view.GetMoveType() == BattleTroopView.TroopMoveType.Walk ? _spline.GetDirection(_splineProgression).ToVector3() :
                    _view.IsLookingRight ? Vector3.right : Vector3.left;
                _view.SetWorldPosition(pt, direction);

                var newPoint = _converter.WorldToPoint(pt).ToVector2Int();
                // Each change of hex is reported once, with the hex left and the hex entered, so a
                // path through three new hexes raises three signals.
                if (newPoint != _lastPoint)
                {
                    _movementDetector.SignalTroopStepped(_view.TroopState.Id, _lastPoint, newPoint);
                    _lastPoint = newPoint;
                }

                // The last evaluated point can overshoot the goal, so the hex position is set
                // explicitly to the path's final point.
                if (_splineProgression > 1f)
                {
                    _doMove = false;
                    _view.SetHexPosition(_goalPoint);
                    _puppet.RevertToIdle(false);
                }
            }
        }

        public override void HandleExit()
        {
            // The stop sound plays only if a start sound was played on entering.
            if (_moveStartedEventController != null)
            {
                if (!string.IsNullOrEmpty(_view.AudioDefinition.MovementStoppedKey))
                {
                    _view.PlaySoundEvent(_view.AudioDefinition.MovementStoppedKey);
                }

                _moveStartedEventController = null;
            }

            _view.Animator.OnEventTrigger -= HandleAnimatorEvent;

            _view.WorldTransform.MonoTransform.DOScale(
                    1f, _view.VisualDefinition.MoveScaleDuration)
                    .SetEase(Ease.OutBack);

            _doMove = false;
            if (_spline.IsCreated)
            {
                TriggerWalkEffect();
            }

            // Trigger zone of control on ending position
            foreach (var nearbyTroopState in _battleFacade.Troops.All)
            {
                // Tests every troop in the battle against this troop's current position and plays
                // the trigger effect on each one that exerts zone of control over it.
                if (ZoneOfControlTriggerSystem.ExertsZoneOfControl(_view.TroopState, nearbyTroopState, _view.TroopState.Position, _battleFacade.Level))
                {
                    IBattleTroopView nearbyTroopView = _view.ViewManager.GetTroopView(nearbyTroopState.Id);
                    _effectsManager.Apply(StaticSFX._165_Trigger_Zone_Of_Control_post_Move, nearbyTroopView, nearbyTroopView.IsLookingRight);
                }
            }

            _puppet.CompleteWaiter(BattleTroopViewStateType.Move);
        }

        private void HandleAnimatorEvent(string eventName)
        {
            // Ground is sampled under the sprite's current position. The sound event key joins the
            // unit's name key and the animator event name with an underscore, e.g. name key Foo
            // and event Step give Foo_Step.
            Vector2Int point = _converter.WorldToPoint(_view.Animator.DefaultSpriteTransform.position).ToVector2Int();
            string groundKey = _battleFacade.Level.GetGroundSoundKey(point);

            _view.SetSoundSwitch(@"GroundType", groundKey);
            var unit = _factionLookup.GetUnit(_view.TroopState.Reference);
            var nameKey = unit.NameKeyNoPath;
            var fullEventNameKey = nameKey + @"_" + eventName;

            _view.PlaySoundEvent(fullEventNameKey);

            if (_spline.IsCreated)
            {
                TriggerWalkEffect();
            }
        }

        private void TriggerWalkEffect()
        {
            Vector2Int point = _converter.WorldToPoint(_view.Animator.DefaultSpriteTransform.position).ToVector2Int();
            string groundKey = _battleFacade.Level.GetGroundSpecialEffectKey(point);
            // The effect is mirrored by the sign of the spline direction's x component at the
            // current progress; positive counts as facing right.
            var direction = _spline.GetDirection(_splineProgression);
            _effectsManager.Apply(
                (UInt16)_groundMappings.GetBattleEffect(groundKey), 
                _view, 
                direction.x > 0);
        }
    }
}
