/*
 * Keeps the battle camera between the battlefield center and the acting troop. Initialize computes
 * the center, starts the camera there and subscribes to map replacement and zoom closeup events,
 * and Dispose removes both subscriptions. Each late tick, a smoothed troop point follows the
 * midpoint of center and current troop, and the closeup value blends the camera from center toward
 * that point before the base tick runs.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleCameraController : AbstractCameraController, IInitializable
    {
        private readonly IClientBattleFacade _battleFacade;
        private readonly IBattleViewManager _viewManager;
        /// <summary>
        /// Latest closeup value from the zoomer, used as the blend factor: 0 keeps the camera at
        /// the center and 1 puts it fully on the smoothed troop point.
        /// </summary>
        private float _closeupTime;
        private Vector3 _centerPosition;
        /// <summary>
        /// Smoothed target that trails the computed troop point instead of jumping when the acting
        /// troop changes.
        /// </summary>
        private Vector3 _troopPosition;

        /// <summary>
        /// Static, so one value is shared by every instance and handed to the base class through
        /// fixedPanning.
        /// </summary>
        public static float2 FIXED_PANNING = float2.zero;

        protected override float2 fixedPanning => FIXED_PANNING;
        protected override bool allowClamping => false;

        [Inject]
        public BattleCameraController(
            ICameraLookup cameraLookup,
            ITime time,
            IInputManager inputManager,
            IAsyncTaskProcessor taskProcessor,
            Settings settings,
            ICartographyConverter converter,
            ICartographyFacade cartography,
            IClientBattleFacade battleFacade,
            IBattleViewManager viewManager,
            ICameraSignalsInternal cameraSignals,
              IFrameRateManager frameRateManager,
              ICommandWaiter commandWaiter)
            : base(
                time,
                inputManager,
                taskProcessor,
                cameraLookup,
                settings,
                converter,
                cartography,
                cameraSignals,
                frameRateManager,
                commandWaiter)
        {
            _battleFacade = battleFacade;
            _viewManager = viewManager;
        }

        public void Initialize()
        {
            _battleFacade.Level.OnMapReplaced += RecalculateAreaRect;
            _centerPosition = CalculateCenterPosition();
            // Seeding the smoothed point with the center makes the first ticks start from the
            // center rather than from the zero vector.
            _troopPosition = _centerPosition;
            Position = _centerPosition;
            CameraZoomer.OnZoomCloseup += HandleCloseup;
            RecalculateAreaRect();
        }
        
        public override void Dispose()
        {
            _battleFacade.Level.OnMapReplaced -= RecalculateAreaRect;
            CameraZoomer.OnZoomCloseup -= HandleCloseup;
            base.Dispose();
        }

        private void HandleCloseup(float time)
        {
            _closeupTime = time;
        }

        protected override void InternalLateTick()
        {
            // When IsEnabled() reports true, the tick returns before moving the camera or running
            // the base tick.
            if (IsEnabled())
            {
                return;
            }
            
            // Per-frame exponential smoothing: at 60 fps the factor is about 0.033, so the point
            // covers roughly 3% of the remaining gap each frame.
            _troopPosition = math.lerp(_troopPosition, CalculateTroopPosition(), Time.smoothDeltaTime * 2);
            
            Position = (Vector3)math.lerp(_centerPosition, _troopPosition, _closeupTime);

            base.InternalLateTick();
        }

        private Vector3 CalculateTroopPosition()
        {
            if (_battleFacade?.Troops.Current == null)
            {
                return _centerPosition;
            }

            var troopView = _viewManager.GetTroopView(_battleFacade.Troops.Current.Id);
            if (troopView == null)
            {
                return _centerPosition;
            }

            // Midpoint, not the troop itself: with the center at (0,0,0) and the troop at
            // (10,0,4), this returns (5,0,2).
            return (Vector3)math.lerp(_centerPosition, troopView.WorldTransform.Position, 0.5f);
        }
    }
}
