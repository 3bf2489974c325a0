/*
 * Drives the adventure-map camera from game events and player input. Initialize subscribes to map
 * replacement, new turns, scene loads, selection changes, HUD centring, the focus and move inputs,
 * drags, and siege and trigger events, and Dispose detaches the event handlers. Each handler turns
 * the selected commander or map entity into a world point through the cartography converter, then
 * calls the base class's MoveToPosition, SnapToPosition or MoveToIncludePosition. Any move that
 * reaches OnMoveToPosition is dropped unless the fog value at the target tile equals 255.
 * CommanderCameraFollower can set a sticky flag after snapping to another team's commander; the
 * next local turn then sends the camera back to the selected commander.
 */
using AbstractCameraController = SongsOfConquest.Client.AbstractCameraController;
using System;
using System.Linq;
using Cinemachine;
using Fennelia.Cartography;
using Fennelia.MapGenerator.CartogramOutlines;
using Fennelia.Sound;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Map;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Logging.EventPayloads;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureCameraController : AbstractCameraController, IInitializable
    {
        /// <summary>
        /// Static, so every instance shares the same panning value; fixedPanning passes it to the
        /// base class.
        /// </summary>
        public static float2 FIXED_PANNING = float2.zero;
        
        protected override float2 fixedPanning => FIXED_PANNING;

        private IClientAdventureFacade _facade;
        private readonly ISelectionHandler _selectionHandler;
        
        /// <summary>
        /// These fields are filled by field injection after the constructor runs, so they are still
        /// null inside it and can be used only from Initialize onward.
        /// </summary>
        [Inject]
        private IHUDActionSignals _actionSignals;

        [Inject]
        private ISceneLoader _sceneLoader;

        [Inject]
        private ICartographyConverter _cartographyConverter;

        [Inject]
        private IFogManager _fogManager;
        
        [Inject]
        private ISoundManager _soundManager;

        /// <summary>
        /// battleResult is optional. When one is bound, the camera's starting Position is set to
        /// the world point of the battle's location.
        /// </summary>
        [Inject]
        public AdventureCameraController(SongsOfConquest.Utilities.ICameraLookup cameraLookup, 
                                         Fennelia.Utilities.ITime time,
                                         Fennelia.Utilities.IAsyncTaskProcessor taskProcessor,
                                         IInputManager inputManager,
                                         IClientAdventureFacade facade,
                                         ICartographyConverter converter, 
                                         ICartographyFacade cartography,
                                         [InjectOptional] IBattleResult battleResult,
                                         AbstractCameraController.Settings settings, 
                                         ISelectionHandler selectionHandler,
                                         ICameraSignalsInternal cameraSignals,
                                         ICommandWaiter commandWaiter,
                                         IFrameRateManager frameRateManager): 
            base(time, inputManager, taskProcessor, cameraLookup, settings, converter, cartography, cameraSignals, frameRateManager, commandWaiter)
        {
            _facade = facade;
            _selectionHandler = selectionHandler;

            if (battleResult != null)
            {
                Position = (Vector3)_converter.PointToWorld(battleResult.Location.ToInt2());
            }
        }
        
        /// <summary>
        /// HasSnappedToWielder sets this flag when the follower snaps onto a commander that is not
        /// local. HandleNewTurn clears it once a local team's turn starts.
        /// </summary>
        private bool _cameraHasSnappedToAnotherTeamsWielder;
        
        /// <summary>
        /// RecalculateAreaRect is also called directly at the end, so the area is set up without
        /// waiting for OnMapReplaced.
        /// </summary>
        public void Initialize()
        {
            _facade.Level.OnMapReplaced += RecalculateAreaRect;
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _sceneLoader.OnSceneLoadCompleted += HandleSceneLoadCompleted;
            _selectionHandler.OnCommanderChanged += OnCommanderSelectionChanged;
            _selectionHandler.OnMapEntityChanged += HandleMapEntityChanged;
            _actionSignals.OnCenterSelection += HandleCenterSelection;
            _inputManager.AddInputCallback(InputActions.Adventure.FocusSelected, HandleHotkeyFocusSelected);
            _inputManager.AddInputCallback(InputActions.Camera.MoveCamera, HandleMoveCamera);
            _inputManager.Screen.Primary.OnStart += HandleBeginDrag;
            _facade.Commands.OnMapEntityConvertStarted += HandleConvertStarted;
            _facade.Commands.OnMapEntityRazeStarted += HandleRazeStarted;
            _facade.Commands.OnTriggerSeriesCompleted += HandleTriggerSeriesCompleted;

            RecalculateAreaRect();
        }

        /// <summary>
        /// A primary-screen drag and the move-camera input both cancel any move to a target and go
        /// back to panning.
        /// </summary>
        private void HandleBeginDrag()
        {
            AbortMoveToTargetAndGotoPan();
        }
        
        private void HandleMoveCamera()
        {
            AbortMoveToTargetAndGotoPan();
        }
        
        /// <summary>
        /// Detaches the event handlers added in Initialize so the controller stops reacting to
        /// them, then lets the base class dispose.
        /// </summary>
        public override void Dispose()
        {
            _facade.Level.OnMapReplaced -= RecalculateAreaRect;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _sceneLoader.OnSceneLoadCompleted -= HandleSceneLoadCompleted;
            _selectionHandler.OnCommanderChanged -= OnCommanderSelectionChanged;
            _selectionHandler.OnMapEntityChanged -= HandleMapEntityChanged;
            _actionSignals.OnCenterSelection -= HandleCenterSelection;
            _inputManager.Screen.Primary.OnStart -= HandleBeginDrag;
            _facade.Commands.OnMapEntityConvertStarted -= HandleConvertStarted;
            _facade.Commands.OnMapEntityRazeStarted -= HandleRazeStarted;
            _facade.Commands.OnTriggerSeriesCompleted -= HandleTriggerSeriesCompleted;
            _inputManager.Unregister(this);
            
            base.Dispose();
        }

        private void HandleTriggerSeriesCompleted()
        {
            ShowHud();
        }
        
        private void HandleConvertStarted(OnMapEntityConvertPayload payload)
        {
            HandleSiege(payload.MapEntityId);
        }

        /// <summary>
        /// The raze event gives the entity id first; its second argument is not used here.
        /// </summary>
        private void HandleRazeStarted(int mapEntityId, int arg2)
        {
            HandleSiege(mapEntityId);
        }
        
        /// <summary>
        /// Snaps only when all three conditions hold: following hostile commanders is off, the
        /// current turn is not a local team's, and the site first belonged to the local team in
        /// control. Example: with the setting off, another team razing a site first owned by the
        /// local team snaps the camera to that site. With the setting on, nothing happens here.
        /// </summary>
        private void HandleSiege(int mapEntityId)
        {
            if (_clientSettings.CameraFollowHostileCommanders == false
                && _facade.Teams.IsCurrentLocal == false
                && _facade.MapEntities.GetOriginalOwningTeamId(mapEntityId) == _facade.Teams.LocalTeamInControlId)
            {
                SnapToPosition(_converter.PointToWorld(_facade.MapEntities.Get(mapEntityId).Position.ToInt2()));
            }
        }

        /// <summary>
        /// Guards every move that reaches the base class. The target is converted to a tile, and
        /// the move goes ahead only when that tile's fog value equals 255. Any other value drops
        /// the move silently, whether or not it was forced.
        /// </summary>
        protected override void OnMoveToPosition(Vector3 position, bool forced)
        {
            var atPoint = _cartographyConverter.WorldToPoint(position);
            var fog = _fogManager.GetFog(atPoint.x, atPoint.y);
            if (fog == 255)
            {
                base.OnMoveToPosition(position, forced);
            }
        }

        private void HandleCenterSelection()
        {
            HandleHotkeyFocusSelected();
        }

        /// <summary>
        /// Runs after a scene load. A selected commander takes precedence over a selected map
        /// entity; with neither selected, the camera stays where it is.
        /// </summary>
        private void SnapToSelection()
        {
            if (_selectionHandler.SelectedCommander != null)
            {
                SnapToPosition(_converter.PointToWorld(_selectionHandler.SelectedCommander.Position.ToInt2()));
            }
            else if (_selectionHandler.SelectedMapEntity != null)
            {
                SnapToPosition(_converter.PointToWorld(_selectionHandler.SelectedMapEntity.Position.ToInt2()));
            }
        }
        
        /// <summary>
        /// Ignored while a forced movement is running, or when the payload carries no entity.
        /// </summary>
        private void HandleMapEntityChanged(MapEntityChangedPayload payload)
        {
            if (IsMovementForced)
            {
                return;
            }
            
            var selectionSource = payload.SelectionSource;
            var mapEntity = payload.SelectedMapEntity;

            if (mapEntity == null)
            {
                return;
            }

            // True only for the listed static site categories.
            var isStaticSite = mapEntity.Category == MapEntityCategory.Settlement
                                          || mapEntity.Category == MapEntityCategory.Town
                                          || mapEntity.Category == MapEntityCategory.Building
                                          || mapEntity.Category == MapEntityCategory.BuildSite
                                          || mapEntity.Category == MapEntityCategory.TroopDwelling
                                          || mapEntity.Category == MapEntityCategory.ResourceGenerator;

            // Static sites picked from the town list, the commander HUD, the store commander or
            // game logic are moved to with the second argument true and no offset. A hotkey
            // selection moves to any entity with the default arguments. Every other source, or a
            // non-static site from those sources, leaves the camera alone.
            if ((selectionSource == SelectionSource.TownListHUD 
                || selectionSource == SelectionSource.CommanderHUD
                || selectionSource == SelectionSource.StoreCommander
                || selectionSource == SelectionSource.GameLogic) 
                && isStaticSite)
            {
                MoveToPosition(_converter.PointToWorld(mapEntity.Position.ToInt2()), true, Vector3.zero);
            }
            else if (selectionSource == SelectionSource.Hotkey)
            {
                if (mapEntity != null)
                {
                    MoveToPosition(_converter.PointToWorld(mapEntity.Position.ToInt2()));
                }
            }
        }

        /// <summary>
        /// Only selections made outside the world view move the camera, and only for a commander of
        /// a local team. World or Unspecified sources, a null commander and other teams' commanders
        /// are ignored.
        /// </summary>
        private void OnCommanderSelectionChanged(CommanderChangedPayload payload)
        {
            if (IsMovementForced)
            {
                return;
            }
            
            var source = payload.SelectionSource;
            if (source == SelectionSource.World || source == SelectionSource.Unspecified)
            {
                return;
            }
            var selectedCommander = payload.SelectedCommander;
            if (selectedCommander == null
                || !_facade.Teams.GetIsLocal(selectedCommander.TeamId))
            {
                return;
            }
            
            // HUD and game-logic selections go to the commander or its path destination. A hotkey
            // does the same but forces the second MoveToPosition argument to true. Any other
            // source calls MoveToIncludePosition with the commander's position.
            switch (payload.SelectionSource)
            {
                case SelectionSource.CommanderHUD:
                case SelectionSource.GameLogic:
                    MoveToCommanderOrPathDestination(selectedCommander);
                    break;
                case SelectionSource.Hotkey:
                    MoveToCommanderOrPathDestination(selectedCommander, true);
                    break;
                default:
                    MoveToIncludePosition(_converter.PointToWorld(selectedCommander.Position.ToInt2()));
                    break;
            }
        }
        
        /// <summary>
        /// The focus hotkey and the HUD centre button both come here. A selected commander takes
        /// precedence over a selected map entity and also plays the camera-move sound; a map entity
        /// is moved to without sound.
        /// </summary>
        private void HandleHotkeyFocusSelected()
        {
            if (IsMovementForced)
            {
                return;
            }
            
            if (_selectionHandler.SelectedCommander != null)
            {
                _soundManager.PostEvent("Adventure_TeleportMenu_MoveCamera");
                MoveToCommanderOrPathDestination(_selectionHandler.SelectedCommander);
            }
            else if (_selectionHandler.SelectedMapEntity != null)
            {
                MoveToPosition(_converter.PointToWorld(_selectionHandler.SelectedMapEntity.Position.ToInt2()));
            }
        }

        /// <summary>
        /// The compound OR keeps the flag set: a later snap to a local commander never clears it,
        /// so one snap to another team's commander is enough.
        /// </summary>
        public void HasSnappedToWielder(ICommanderState commanderState)
        {
            _cameraHasSnappedToAnotherTeamsWielder |= !_facade.Teams.GetIsLocal(commanderState.TeamId);
        }

        /// <summary>
        /// Clears the flag once a local team is current, then returns to the selected commander if
        /// there is one. The flag is cleared even when no commander is selected.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload a)
        {
            if (_cameraHasSnappedToAnotherTeamsWielder && _facade.Teams.IsCurrentLocal)
            {
                _cameraHasSnappedToAnotherTeamsWielder = false;
                
                if (_selectionHandler.SelectedCommander != null)
                {
                    MoveToCommanderOrPathDestination(_selectionHandler.SelectedCommander);
                }
            }
        }

        /// <summary>
        /// In Destination input mode with a destination set, moves to that destination and passes
        /// the flag as given. Otherwise it moves to the commander, passing the flag OR'ed with "not
        /// in Destination mode". Example: outside Destination mode, a false flag gives false ||
        /// true = true; in Destination mode with no destination, a false flag stays false.
        /// </summary>
        private void MoveToCommanderOrPathDestination(ICommanderState commander, bool forceDisableSmallMovement = false)
        {
            var isOnDestinationInputMode = _inputManager.CurrentInputMode == InputMode.Destination;
            if (isOnDestinationInputMode && commander.Destination.HasDestination)
            {
                MoveToPosition(_converter.PointToWorld(commander.Destination.Destination.ToInt2()), forceDisableSmallMovement, Vector3.zero);
            }
            else
            {
                MoveToPosition(_converter.PointToWorld(commander.Position.ToInt2()), forceDisableSmallMovement || !isOnDestinationInputMode, Vector3.zero);
            }
        }
        
        private void HandleSceneLoadCompleted()
        {
            SnapToSelection();
        }

        /// <summary>
        /// Wielder uses the selected commander, or keeps the current Position if no commander is
        /// selected. Point uses the first map entity whose camera focus component Name equals the
        /// reference; if none matches, it logs an error and leaves the camera as it is. None does
        /// nothing, and any other target type throws.
        /// </summary>
        protected override void SnapToCameraIdentifier(CameraFocusPointIdentifier identifier)
        {
            Vector3 position = Position;
            switch (identifier.TargetType)
            {
                case CameraFocusPointTargetType.Wielder:
                    if (_selectionHandler.SelectedCommander != null)
                    {
                        position = _converter.PointToWorld(_selectionHandler.SelectedCommander.Position.ToInt2());
                    }
                    break;
                case CameraFocusPointTargetType.Point:
                    var entity = _facade.MapEntities.All.FirstOrDefault(x => x.TryGetComponent<ICameraFocusPointComponent>(out var focusComponent)
                                                                               && focusComponent.Name == identifier.reference);
                    if (entity == null)
                    {
                        Debug.LogError($"Could not snap to camera since camera target reference {identifier} was not found");
                        return;
                    }
                    position = _converter.PointToWorld(entity.Position.ToInt2());
                    break;
                case CameraFocusPointTargetType.None:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // A running Cinemachine blend is stopped before the position is set, so the jump is
            // not mixed with that blend.
            Camera.StopCinemachineBlending();
            SetPosition(position);
        }

        /// <summary>
        /// The null-conditional skips the signal if the injected field has not been set.
        /// </summary>
        protected override void HideHud()
        {
            _actionSignals?.OnHideHud();
        }

        protected override void ShowHud()
        {
            _actionSignals?.OnShowHud();
        }
    }
}
