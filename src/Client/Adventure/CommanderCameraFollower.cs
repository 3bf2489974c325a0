/*
 * Makes the adventure camera follow a commander while it walks. HandleCommanderMoved, subscribed
 * in Initialize, chooses whether to follow the moving commander based on its team and the client's
 * follow settings, and sets it as the target, sometimes after a delay. Each Tick then acts while
 * that commander's view is in the Move state and its tile has fog value 255. If the commander is
 * inside the view, the camera eases along with a shrinking offset. Otherwise the camera snaps to
 * the commander and reports the snap to AdventureCameraController.
 */
using System;
using System.Linq;
using Cinemachine;
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Map;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using ITime = Fennelia.Utilities.ITime;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Adventure
{
    public class CommanderCameraFollower : IInitializable, IDisposable, ITickable
    {
        /// <summary>
        /// OffsetSpeed scales how fast the starting offset decays in Tick. Delay is the wait passed
        /// to the task processor before following the local team's own commanders.
        /// </summary>
        private const float OffsetSpeed = 1f;
        private const float Delay = 0.25f;
        
        private AdventureCameraController _cameraController;
        private IFogManager _fogManager;
        private IClientAdventureFacade _facade;
        private ICommanderViewManager _viewManager;
        private ICartographyConverter _converter;
        private IClientSettings _clientSettings;
        private IAsyncTaskProcessor _taskProcessor;
        private ITime _time;
        private IInputManager _inputManager;
        
        [Inject]
        private ISoundManager _soundManager;
        
        /// <summary>
        /// The current follow target; null means nothing is being followed.
        /// </summary>
        private ICommanderViewLookup _commanderToFollow;
        private bool CameraFollowOwnCommanders => _clientSettings.CameraFollowOwnCommanders;

        [Inject]
        public CommanderCameraFollower(AdventureCameraController cameraController,
                                       IFogManager fogManager,
                                       IClientAdventureFacade facade,
                                       ICommanderViewManager viewManager,
                                       ICartographyConverter converter,
                                       IClientSettings clientSettings,
                                       IAsyncTaskProcessor taskProcessor,
                                       ITime time,
                                       IInputManager inputManager)
        {
            _cameraController = cameraController;
            _fogManager = fogManager;
            _facade = facade;
            _viewManager = viewManager;
            _converter = converter;
            _clientSettings = clientSettings;
            _taskProcessor = taskProcessor;
            _time = time;
            _inputManager = inputManager;
        }

        /// <summary>
        /// Horizontal offset from the commander to the camera, taken when following starts and
        /// eased toward zero so the camera drifts onto the commander instead of jumping.
        /// </summary>
        private Vector3 _offset = Vector3.zero;

        public void Initialize()
        {
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
        }

        public void Tick()
        {
            if (_commanderToFollow != null && _commanderToFollow.LatestViewState == CommanderViewStateType.Move)
            {
                var atPoint = _converter.WorldToPoint(_commanderToFollow.WorldPosition);
                var fog = _fogManager.GetFog(atPoint.x, atPoint.y);
                if (fog == 255)
                {
                    // Inside the view, the camera tracks the commander plus the offset, and the
                    // offset then shrinks by the fraction smoothDeltaTime * OffsetSpeed each
                    // frame. Example: at about 60 frames per second, an offset of 3 becomes about
                    // 2.95 after one frame.
                    if (_cameraController.IsInsideView(_commanderToFollow.WorldPosition))
                    {
                        _cameraController.MoveToPosition(_commanderToFollow.WorldPosition, false, offset: _offset);

                        // Move our position a step towards the target.
                        _offset = Vector3.Lerp(_offset, Vector3.zero, Time.smoothDeltaTime * OffsetSpeed);
                    }
                    else
                    {
                        // Outside the view, the camera snaps instead and the offset is cleared.
                        // The controller is told about the snap so that a snap to another team's
                        // commander can send the camera back on the next local turn.
                        _soundManager.PostEvent("Adventure_TeleportMenu_MoveCamera");
                        _cameraController.SnapToPosition(_commanderToFollow.WorldPosition);
                        _offset = Vector3.zero;
                        _cameraController.HasSnappedToWielder(_commanderToFollow.CommanderState);
                    }
                }
            }
        }

        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            // Events flagged cameraIgnore keep the current target. Any other move clears the
            // target first, so a move that matches no branch below stops the following.
            if (payload.cameraIgnore)
            {
                return;
            }
            
            _commanderToFollow = null;
            // A commander of the local team in control is never counted as an ally, so the
            // own-team and ally branches cannot both match.
            var isLocalTeamInControl = _facade.Teams.LocalTeamInControl != null
                               && _facade.Teams.LocalTeamInControlId == payload.commander.TeamId;
            var isAllyTeam = payload.commander.TeamId != _facade.Teams.LocalTeamInControlId 
                             && _facade.Teams.IsInPartnership(payload.commander.TeamId, _facade.Teams.LocalTeamInControlId);

            if (CameraFollowOwnCommanders && isLocalTeamInControl)
            {
                // Want to follow ourselves in all cases when our setting is enabled
                TryFollowWielder(payload.commander, true);
            }
            else if (_clientSettings.CameraFollowAllyCommanders && isAllyTeam && !_facade.Teams.IsInCurrentTurn(_facade.Teams.LocalTeamInControl))
            {
                // Want to follow our ally commander if our setting is enabled, we are not in our own turn, and the commander is from one of our allied teams
                TryFollowWielder(payload.commander, false);
            }
            else if (_clientSettings.CameraFollowHostileCommanders 
                     && !isAllyTeam 
                     && !isLocalTeamInControl 
                     && _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId) != TeamInteractionState.FullyInteractive)
            {
                // Hostile branch: the hostile-follow setting is on, the commander is neither
                // allied nor the local team's, and the local team is not fully interactive.
                // Following starts at once.
                TryFollowWielder(payload.commander, false);
            }
        }

        /// <summary>
        /// Commanders without a view are skipped. The local team's own commanders are followed
        /// after Delay; all others are followed at once.
        /// </summary>
        private void TryFollowWielder(ICommanderState commander, bool addDelayBeforeFollow)
        {
            if (!_viewManager.HasView(commander.Id))
            {
                return;
            }
            
            if (addDelayBeforeFollow)
            {
                _taskProcessor.Delay(Delay, _time).Wait(() => { StartFollowingWielder(commander); });
            }
            else
            {
                StartFollowingWielder(commander);
            }
        }
        
        /// <summary>
        /// Takes the view lookup as the target and records the camera's offset from it, with y set
        /// to zero. Example: a camera at (12, 30, 5) and a commander at (10, 0, 5) give an offset
        /// of (2, 0, 0).
        /// </summary>
        private void StartFollowingWielder(ICommanderState commander)
        {
            _commanderToFollow = _viewManager.GetViewLookup(commander.Id);
            if (_commanderToFollow == null)
            {
                return;
            }
            _offset = _cameraController.Position - _commanderToFollow.WorldPosition;
            _offset.y = 0;
        }
    }
}
