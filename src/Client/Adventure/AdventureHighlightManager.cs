/*
 * Keeps outline and selection-marker highlights on the adventure map in step with hover and
 * selection. A five-state machine drives selection. Entering SelectedCommander or
 * SelectedMapEntity places a marker and leaving it clears it, None clears both kinds of marker,
 * and CommanderIsMoving and WaitingForTurn have no handlers. SetCurrentTile records the hovered
 * tile and whether it is reachable, and UpdateHoverOutlines then outlines at most one commander or
 * map entity, tracked by _currentHighlightedObjectId, with a colour from GetOutlineColor and a
 * hover sound.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Constants;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using Fennelia.Sound;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureHighlightManager : IAdventureHighlightManager, IInitializable
    {
        public enum State
        {
            None,
            SelectedCommander,
            SelectedMapEntity,
            CommanderIsMoving,
            WaitingForTurn
        }

        private StateMachine<State> _stateMachine = new StateMachine<State>("HumanAdventureController: Outlines");
        private ClientAdventureColors _adventureClientColors;
        private IMapEntityHighlightUtility _mapEntityHighlightUtility;
        private ICommanderHighlightUtility _commanderHighlightUtility;

        /// <summary>
        /// Id of the outlined hovered object, or -1 for none. It does not record whether the object
        /// is a commander or a map entity, so clears send it to both utilities.
        /// </summary>
        private int _currentHighlightedObjectId = -1;

        private IClientAdventureFacade _facade;
        private Fog.IFogRenderer _fogRenderer;

        private Vector2Int _currentHoverTile;
        private bool _canReachHoverTile;
        /// <summary>
        /// Tile of the current selection; hovering it draws no outline.
        /// </summary>
        private Vector2Int _currentSelectTile;
        private bool _isCurrentlyOverUI;

        private ISoundManager _soundManager;
        private IClientSettings _clientSettings;
        private ISelectionHandler _selectionHandler;


        [Inject]
        public AdventureHighlightManager(
            ClientAdventureColors adventureClientColors,
            IMapEntityHighlightUtility mapEntityHighlightUtility,
            ICommanderHighlightUtility commanderHighlightUtility,
            IClientAdventureFacade facade,
            Fog.IFogRenderer fogRenderer,
            ISoundManager soundManager,
            IClientSettings clientSettings,
            ISelectionHandler selectionHandler)
        {
            _soundManager = soundManager;
            _clientSettings = clientSettings;
            _selectionHandler = selectionHandler;
            _adventureClientColors = adventureClientColors;
            _mapEntityHighlightUtility = mapEntityHighlightUtility;
            _commanderHighlightUtility = commanderHighlightUtility;
            _facade = facade;
            _fogRenderer = fogRenderer;

            _stateMachine.RegisterState(State.None, HandleNoneEnter);
            _stateMachine.RegisterState(State.SelectedCommander, HandleSelectedCommanderEnter, null, HandleSelectedCommanderExit);
            _stateMachine.RegisterState(State.SelectedMapEntity, HandleSelectedMapEntityEnter, null, HandleSelectedMapEntityExit);
            _stateMachine.RegisterState(State.CommanderIsMoving);
            _stateMachine.RegisterState(State.WaitingForTurn);
        }

        public void Initialize()
        {
            _stateMachine.ChangeState(State.None);
        }

        public void SetCurrentTile(Vector2Int currentTile, bool isCurrentlyOverUI, bool canReach)
        {
            _currentHoverTile = currentTile;
            _canReachHoverTile = canReach;
            _isCurrentlyOverUI = isCurrentlyOverUI;

            // While a commander moves, the hover data is stored but outlines are left as they are.
            if (_stateMachine.CurrentStateType != State.CommanderIsMoving)
                UpdateHoverOutlines();
        }

        public void SetState(State state)
        {
            // With the debug flag set, any requested state becomes None.
            if (!_clientSettings.Debug.DisableAdventureHoverIndicators)
            {
                _stateMachine.ChangeState(state);
                return;
            }

            _stateMachine.ChangeState(State.None);
        }

        public void SetCommanderIsMoving()
        {
            SetState(State.CommanderIsMoving);
        }

        private void HandleNoneEnter()
        {
            // Moves the selected tile to (-100, -100) so the old selection's tile no longer
            // suppresses hover outlines.
            _currentSelectTile = new Vector2Int(-100, -100);
            UpdateHoverOutlines();
            _commanderHighlightUtility.ClearSelectionMarkers();
            _mapEntityHighlightUtility.ClearSelectionMarkers();
        }

        private void HandleSelectedCommanderEnter()
        {
            // Without a selected commander, or outside the local team's turn, the state changes
            // but no marker is placed.
            if (_selectionHandler.SelectedCommander == null || !_facade.Teams.IsCurrentLocal)
                return;

            // The hovered object's outline is cleared on both utilities before the marker goes on.
            _commanderHighlightUtility.ClearOutline(_currentHighlightedObjectId);
            _mapEntityHighlightUtility.ClearOutline(_currentHighlightedObjectId);

            _commanderHighlightUtility.SetSelectionMarker(_selectionHandler.SelectedCommander.Id);
            _currentSelectTile = _selectionHandler.SelectedCommander.Position;
        }

        private void HandleSelectedCommanderExit()
        {
            _commanderHighlightUtility.ClearOutlines();
            _commanderHighlightUtility.ClearSelectionMarkers();
        }

        private void HandleSelectedMapEntityEnter()
        {
            if (_selectionHandler.SelectedMapEntity == null)
            {
                // With nothing selected, it falls back to None from inside this enter handler.
                SetState(State.None);
                return;
            }

            _commanderHighlightUtility.ClearOutline(_currentHighlightedObjectId);
            _mapEntityHighlightUtility.ClearOutline(_currentHighlightedObjectId);

            _currentSelectTile = _selectionHandler.SelectedMapEntity.Position;
            _mapEntityHighlightUtility.SetSelectionMarkers(_selectionHandler.SelectedMapEntity.Id);
        }

        private void HandleSelectedMapEntityExit()
        {
            _mapEntityHighlightUtility.ClearOutlines();
            _mapEntityHighlightUtility.ClearSelectionMarkers();
        }

        private void UpdateHoverOutlines()
        {
            // Over UI, on the selected tile, on a tile whose fog value is not 255, or with no team
            // in control, all outlines clear and the tracked id resets.
            if (_isCurrentlyOverUI
                || _currentHoverTile == _currentSelectTile
                || _fogRenderer.GetFog(_currentHoverTile.x, _currentHoverTile.y) != 255
                || _facade.Teams.LocalTeamInControl == null)
            {
                _currentHighlightedObjectId = -1;
                _mapEntityHighlightUtility.ClearOutlines();
                _commanderHighlightUtility.ClearOutlines();

                return;
            }

            // The debug flag clears outlines and commander markers but leaves the tracked id as it
            // was.
            if (_clientSettings.Debug.DisableAdventureHoverIndicators)
            {
                _mapEntityHighlightUtility.ClearOutlines();
                _commanderHighlightUtility.ClearOutlines();
                _commanderHighlightUtility.ClearSelectionMarkers();
                return;
            }

            // A commander on the tile takes priority over a map entity.
            if (TryGetCommanderAtPoint(_currentHoverTile, out var commanderState))
            {
                // Hovering the same object again returns early, so the sound plays once for each
                // newly hovered object.
                if (_currentHighlightedObjectId == commanderState.Id)
                {
                    return;
                }

                _commanderHighlightUtility.ClearOutline(_currentHighlightedObjectId);
                _currentHighlightedObjectId = commanderState.Id;

                _mapEntityHighlightUtility.ClearOutlines();
                _commanderHighlightUtility.SetOutline(commanderState.Id, GetOutlineColor(commanderState.TeamId, true, _canReachHoverTile));
                _soundManager.PostEvent("Common_HoverInteractable");
            }
            else if (TryGetMapEntityAtPoint(_currentHoverTile, out var mapEntity))
            {
                if (_currentHighlightedObjectId == mapEntity.Id)
                {
                    return;
                }

                _mapEntityHighlightUtility.ClearOutline(_currentHighlightedObjectId);
                _currentHighlightedObjectId = mapEntity.Id;
                // The outline colour follows the entity's owning team, which is -1 when it has no
                // owner.
                var teamId = _facade.MapEntities.GetOwningTeamId(mapEntity.Id);
                _mapEntityHighlightUtility.SetOutline(mapEntity.Id, GetOutlineColor(teamId, false, _canReachHoverTile));
                _commanderHighlightUtility.ClearOutlines();
                _soundManager.PostEvent("Common_HoverInteractable");
            }
            else if (_currentHighlightedObjectId != -1)
            {
                _commanderHighlightUtility.ClearOutline(_currentHighlightedObjectId);
                _mapEntityHighlightUtility.ClearOutline(_currentHighlightedObjectId);
                _currentHighlightedObjectId = -1;
            }
        }

        private bool TryGetCommanderAtPoint(Vector2Int point, out ICommanderState commanderState)
        {
            commanderState = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, point);
            return commanderState != null;
        }

        private bool TryGetMapEntityAtPoint(Vector2Int point, out IMapEntity mapEntity)
        {
            mapEntity = _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, point);

            // A map entity counts only when CanHover allows it.
            return mapEntity != null && mapEntity.CanHover();
        }

        private Color GetOutlineColor(int teamId, bool isCommander, bool canReach)
        {
            if (!canReach)
            {
                // An unreachable target uses the inactive colour whatever its team.
                return Constants.Adventure.SelectionAndPathInactiveColor;
            }

            // Example: a reachable unowned or neutral map entity gets the active colour. A neutral
            // commander skips the first test and gets the active colour only if its team is
            // partnered with the local team, otherwise the enemy hover colour.
            return
                (teamId == -1 || _facade.Teams.Get(teamId).GetIsNeutral()) && !isCommander ? Constants.Adventure.SelectionAndPathActiveColor :
                _facade.Teams.IsInPartnership(teamId, _facade.Teams.LocalTeamInControl?.Id ?? -1) ? Constants.Adventure.SelectionAndPathActiveColor :
                _adventureClientColors.HoverEnemyOutlineColor;
        }
    }
}
