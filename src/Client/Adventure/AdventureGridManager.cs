/*
 * Draws the adventure-map grid overlays for the local player: the selected commander's movement
 * range and commanders' zones of control. A three-state machine decides what is drawn. Callers
 * push the hovered tile through SetCurrentTile and switch states with SetState, and each state's
 * enter handler clears and rebuilds the overlay. Movement range comes from the level's reach
 * query, widened with interactable map entities just past its edge and with some fogged commander
 * tiles. Two flags pair ClearGrid with RefreshGrid: the grid is refreshed only after a zone of
 * control was set, and cleared only after such a refresh or after Initialize. Claim and
 * commander-statistics events rebuild the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Grid;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Constants;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Utilities;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Color = UnityEngine.Color;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureGridManager : IAdventureGridManager, IInitializable, IDisposable
    {
        /// <summary>
        /// Passed to the threat level's GetColor when a zone of control is tinted by threat.
        /// </summary>
        private const bool USE_THREAT_LEVEL_COLOR = true;

        public enum State
        {
            None,
            Hover,
            WaitingForTurn
        }

        /// <summary>
        /// Each state has only an enter handler; tile and info-mode changes re-request the current
        /// state so that handler redraws the overlay.
        /// </summary>
        private StateMachine<State> _stateMachine = new StateMachine<State>("HumanAdventureController: Grid");

        private IGrid _grid;
        private IInputManager _inputManager;
        private IFogManager _fogManager;
        private readonly ISelectionHandler _selectionHandler;
        private ISpellDefinition _spell;

        private static Color _friendlyZoneOfControlColor = Color.white;

        /// <summary>
        /// Hovered tile. It starts at (-1, -1) until SetCurrentTile stores one, and it is the
        /// target of hover lookups and the cursor-in-range test.
        /// </summary>
        private Vector2Int _currentTile;

        private IClientAdventureFacade _facade;
        [Inject] private IClientSettings _clientSettings;

        private bool _isInfoModeEnabled;

        /// <summary>
        /// Set by RefreshGrid and by Initialize, and reset by ClearGrid, so the grid is cleared
        /// once after something was drawn rather than on every state entry.
        /// </summary>
        private bool _previousDidUpgradeGrid;
        /// <summary>
        /// Raised only by ShowZoneOfControlOnCommander; tells RefreshGrid there is new
        /// zone-of-control data to push to the grid.
        /// </summary>
        private bool _didUpdateGrid;

        /// <summary>
        /// Chooses the grid type for the movement range: active with centre when true, inactive
        /// when false.
        /// </summary>
        private bool _isCursorInRange;

        public bool CursorInRange => _isCursorInRange;

        [Inject]
        public AdventureGridManager(
            IClientAdventureFacade facade,
            IGrid grid,
            IInputManager inputManager,
            IFogManager fogManager,
            ISelectionHandler selectionHandler)
        {
            _facade = facade;
            _grid = grid;
            _inputManager = inputManager;
            _fogManager = fogManager;
            _selectionHandler = selectionHandler;
            _currentTile = new Vector2Int(-1, -1);

            _stateMachine.RegisterState(State.None, HandleNoneEnter);
            _stateMachine.RegisterState(State.Hover, HandleHoverEnter);
            _stateMachine.RegisterState(State.WaitingForTurn, HandleWaitingForTurnEnter);
        }

        public void Initialize()
        {
            _stateMachine.ChangeState(State.None);
            
            // Info mode turns on when ToggleInfoMode starts and off when it is canceled, and both
            // handlers re-request the current state to redraw.
            _inputManager.AddInputCallback(
                InputLevel.ApplicationGlobal,
                new BasicCallback(InputActions.Adventure.ToggleInfoMode, SetInfoModeOn, InputPhase.started),
                new BasicCallback(InputActions.Adventure.ToggleInfoMode, SetInfoModeOff, InputPhase.canceled)
            );

            // Set after the initial None entry, so the first ClearGrid call after Initialize
            // clears the grid.
            _previousDidUpgradeGrid = true;

            _facade.Commands.OnMapEntityClaimed += HandleEntityClaimed;
            _facade.Commands.OnCommanderStatisticsChanged += HandleCommanderStatisticsChanged;
        }

        public void Dispose()
        {
            _inputManager.Unregister(this);
            _facade.Commands.OnMapEntityClaimed -= HandleEntityClaimed;
            _facade.Commands.OnCommanderStatisticsChanged -= HandleCommanderStatisticsChanged;
        }

        public void SetCurrentTile(Vector2Int currentTile, bool isCurrentlyOverUI)
        {
            // Over UI the grid is cleared directly and the stored tile is kept; neither flag is
            // changed.
            if (isCurrentlyOverUI)
            {
                _grid.Clear();
                return;
            }

            _currentTile = currentTile;

            // Re-requests the current state so its enter handler rebuilds the overlay for the new
            // tile.
            _stateMachine.ChangeState(_stateMachine.CurrentStateType);
        }

        public void SetState(State state)
        {
            _stateMachine.ChangeState(state);
        }

        private void HandleNoneEnter()
        {
            ClearGrid();
            SetHighlightModeTiles();

            RefreshGrid();
        }

        private void HandleHoverEnter()
        {
            ClearGrid();
            SetMovementRange();

            if (!_isInfoModeEnabled)
            {
                // With no team in control, the lookup uses team id -1.
                var localPlayer = _facade.Teams.LocalTeamInControl?.Id ?? -1;
                var hoveredCommander = _facade.Commanders.GetAtPoint(localPlayer, _currentTile);

                // Outside info mode, only a commander of another team on the hovered tile shows
                // its zone of control, and the debug setting suppresses even that.
                if (hoveredCommander != null &&
                    hoveredCommander.TeamId != localPlayer &&
                    !_clientSettings.Debug.DisableAdventureHoverIndicators)
                {
                    ShowZoneOfControlOnCommander(hoveredCommander);
                }
            }
            else
            {
                // In info mode every commander in the Default internal state shows its zone, the
                // same as in None.
                SetHighlightModeTiles();
            }

            RefreshGrid();
        }

        private void ClearGrid()
        {
            // Skips the clear when nothing was refreshed since the last clear.
            if (_previousDidUpgradeGrid)
            {
                _grid.Clear();
                _previousDidUpgradeGrid = false;
            }
        }

        private void RefreshGrid()
        {
            // Only zone-of-control drawing raises _didUpdateGrid, so a pass that only sets
            // movement range does not call Refresh here.
            if (_didUpdateGrid)
            {
                _grid.Refresh();
                _didUpdateGrid = false;
                _previousDidUpgradeGrid = true;
            }
        }

        private void SetHighlightModeTiles()
        {
            // Outside info mode None draws no zones, and the debug setting turns the zones off in
            // info mode too.
            if (!_isInfoModeEnabled || _clientSettings.Debug.DisableAdventureHoverIndicators)
                return;

            foreach (var commanderState in _facade.Commanders.All.Where(x => x.InternalState == CommanderInternalState.Default))
            {
                ShowZoneOfControlOnCommander(commanderState);
            }
        }

        public void ClearMovementRange()
        {
            _grid.ClearRange();
        }

        private void HandleWaitingForTurnEnter()
        {
            ClearGrid();
            ClearMovementRange();
        }

        public void SetMovementRange()
        {
            ClearMovementRange();

            // The range is drawn only on the local team's turn, and only when the movement-range
            // setting or info mode is on.
            if (!_facade.Teams.IsCurrentLocal)
                return;

            if (!_clientSettings.MovementRange && !_isInfoModeEnabled)
                return;

            var commander = _selectionHandler.SelectedCommander;
            if (commander == null || commander.InternalState != CommanderInternalState.Default)
                return;

            // Example: with 0.4 moves left nothing is drawn; with 0.5 the reach query runs.
            if (commander.MovesLeft < 0.5f)
            {
                return;
            }

            var localTeam = commander.TeamId;
            var dynamicReach = _facade.Level.PointsWithinReach(localTeam, commander.Position, commander.MovesLeft);

            // The set starts with every reachable point, and the two helpers only add to it.
            var result = dynamicReach.Select(pn => pn.point).ToHashSet();

            AddMapEntitiesAtEdges(result, dynamicReach, commander);
            AddHiddenCommanders(result, commander);

            // A set with one point, such as only the commander's own tile, draws nothing.
            if (result.Count > 1)
            {
                _grid.Set(int2.zero, result.ToArray(), _isCursorInRange ? GridType.AreaOfEffectAndCenter : GridType.AreaOfEffectInactive);
            }
        }

        /// <summary>
        /// Adds tiles just outside reach that hold a map entity the commander could still interact
        /// with from a reachable neighbour. Each reachable point spends its own travel cost, and
        /// its four orthogonal and up to four diagonal neighbours are tested.
        /// </summary>
        private void AddMapEntitiesAtEdges(HashSet<int2> result, PathNode[] dynamicReach, ICommanderState commander)
        {
            var mapEntitiesAtBoundary = new List<int2>();

            var movesLeftAtOrigin = commander.MovesLeft;

            foreach (var pn in dynamicReach)
            {
                var position = pn.point.ToVector2Int();
                if (_facade.Commanders.ExistsAtPoint(commander.TeamId, position) && commander.Position != position)
                {
                    // Commanders are currently always tested if they exist on the tileset so that
                    // there can never be a valid path to the back of a commander but tiles next to commanders can be tested

                    // Only show valid adjacent map entities instead.
                    continue;
                }

                // Moves left after reaching this point. Example: 10 moves at origin and travelCost
                // 7 leave 3, so a neighbouring entity with interaction cost 3 passes and one
                // costing 4 does not.
                var movesLeft = movesLeftAtOrigin - pn.travelCost;

                var upperTile = new int2(position.x, position.y + 1);
                var lowerTile = new int2(position.x, position.y - 1);
                var leftTile = new int2(position.x - 1, position.y);
                var rightTile = new int2(position.x + 1, position.y);

                // Neighbours already in reach are not tested; only tiles outside the reach set can
                // be added.
                var hasUpperTile = result.Contains(upperTile);
                var hasLowerTile = result.Contains(lowerTile);
                var hasLeftTile = result.Contains(leftTile);
                var hasRightTile = result.Contains(rightTile);

                if (!hasUpperTile && PointContainsReachableMapEntity(upperTile.ToVector2Int(), position, movesLeft, commander))
                {
                    mapEntitiesAtBoundary.Add(upperTile);
                }

                if (!hasLowerTile && PointContainsReachableMapEntity(lowerTile.ToVector2Int(), position, movesLeft, commander))
                {
                    mapEntitiesAtBoundary.Add(lowerTile);
                }

                if (!hasLeftTile && PointContainsReachableMapEntity(leftTile.ToVector2Int(), position, movesLeft, commander))
                {
                    mapEntitiesAtBoundary.Add(leftTile);
                }

                if (!hasRightTile && PointContainsReachableMapEntity(rightTile.ToVector2Int(), position, movesLeft, commander))
                {
                    mapEntitiesAtBoundary.Add(rightTile);
                }

                // A diagonal is tested only when one of the two orthogonal tiles beside that
                // corner is in reach; upper-right, for example, needs the upper or the right tile.
                if (hasUpperTile || hasRightTile)
                {
                    var upperRight = new int2(pn.point.x + 1, pn.point.y + 1);
                    if (!result.Contains(upperRight) && PointContainsReachableMapEntity(upperRight.ToVector2Int(), position, movesLeft, commander))
                    {
                        mapEntitiesAtBoundary.Add(upperRight);
                    }
                }

                if (hasLowerTile || hasRightTile)
                {
                    var lowerRight = new int2(pn.point.x + 1, pn.point.y - 1);
                    if (!result.Contains(lowerRight) && PointContainsReachableMapEntity(lowerRight.ToVector2Int(), position, movesLeft, commander))
                    {
                        mapEntitiesAtBoundary.Add(lowerRight);
                    }
                }

                if (hasLowerTile || hasLeftTile)
                {
                    var lowerLeft = new int2(pn.point.x - 1, pn.point.y - 1);
                    if (!result.Contains(lowerLeft) && PointContainsReachableMapEntity(lowerLeft.ToVector2Int(), position, movesLeft, commander))
                    {
                        mapEntitiesAtBoundary.Add(lowerLeft);
                    }
                }

                if (hasUpperTile || hasLeftTile)
                {
                    var upperLeft = new int2(pn.point.x - 1, pn.point.y + 1);
                    if (!result.Contains(upperLeft) && PointContainsReachableMapEntity(upperLeft.ToVector2Int(), position, movesLeft, commander))
                    {
                        mapEntitiesAtBoundary.Add(upperLeft);
                    }
                }
            }

            // The list is merged only after the loop, so every has-check above runs against the
            // original reach set; duplicate entries collapse in the set.
            result.UnionWith(mapEntitiesAtBoundary);
        }

        /// <summary>
        /// True only when the point has an entity the team can interact with, its interaction cost
        /// fits within movesLeftAtOrigin, the elevation step from origin is valid, and no commander
        /// outside the team's partnerships stands there.
        /// </summary>
        private bool PointContainsReachableMapEntity(Vector2Int point, Vector2Int origin, float movesLeftAtOrigin, ICommanderState commander)
        {
            var mapEntity = _facade.MapEntities.GetAt(commander.TeamId, point);
            if (mapEntity == null ||
                !_facade.MapEntities.CanTeamInteractWithMapEntity(commander.TeamId, mapEntity) ||
                !(mapEntity.GetInteractionCost(commander.Id) <= movesLeftAtOrigin) ||
                !_facade.Level.HasValidElevationDifference(point, origin))
            {
                return false;
            }

            var otherCommander = _facade.Commanders.GetAtPoint(commander.TeamId, point);
            if (otherCommander != null && !_facade.Teams.IsInPartnership(commander.TeamId, otherCommander.TeamId))
            {
                return false;
            }

            return true;
        }

        private void AddHiddenCommanders(HashSet<int2> result, ICommanderState commanderState)
        {
            // Reach is recomputed with the UnclaimedCommanders cache, and only its points missing
            // from the standard reach are considered.
            var dynamicReach = _facade.Level.PointsWithinReach(commanderState.TeamId, commanderState.Position, commanderState.MovesLeft, PathfinderCacheType.UnclaimedCommanders);

            foreach (var pn in dynamicReach)
            {
                if (result.Contains(pn.point))
                    continue;

                // A point is kept only when its fog value is 128, it holds a non-empty commander,
                // and that commander's own tile does not have fog value 255.
                if (_fogManager.GetFog(pn.point.x, pn.point.y) != 128)
                    continue;

                var point = pn.point.ToVector2Int();
                var commander = _facade.Commanders.GetAtPoint(commanderState.TeamId, point);
                if (commander == null || commander.GetIsEmpty())
                    continue;

                if (_fogManager.GetFog(commander.Position.x, commander.Position.y) == 255)
                    continue;

                result.Add(pn.point);
            }
        }

        public void CheckCursorInRange()
        {
            if (!_facade.Teams.IsCurrentLocal)
                return;

            if (!_clientSettings.MovementRange && !_isInfoModeEnabled)
                return;

            var commander = _selectionHandler.SelectedCommander;
            if (commander == null)
                return;

            var dynamicReach = _facade.Level.PointsWithinReach(_facade.Teams.LocalTeamInControlId, commander.Position, commander.MovesLeft);

            // Fewer than two reachable points leaves the previous flag unchanged and draws
            // nothing.
            if (dynamicReach.Length < 2)
                return;

            var previousState = _isCursorInRange;
            _isCursorInRange = _facade.Level.IsPointWithinReach(
                _facade.Teams.LocalTeamInControlId,
                commander.Position,
                _currentTile,
                commander.MovesLeft
            );

            if (!_isCursorInRange)
            {
                // A tile outside reach still counts when it holds a map entity the commander can
                // move to and interact with.
                if (_facade.MapEntities.ExistsAt(_facade.Teams.LocalTeamInControlId, _currentTile))
                {
                    var mapEntity = _facade.MapEntities.GetAt(_facade.Teams.LocalTeamInControlId, _currentTile);
                    _isCursorInRange = _facade.Level.CanMoveToAndInteract(mapEntity.Id, commander.Id);
                }

                if (!_isCursorInRange)
                {
                    // Last, the grid's own area test over the reach points decides.
                    var points = dynamicReach.Select(n => n.point).ToArray();
                    _isCursorInRange = _grid.IsPointInArea(points, _currentTile.ToInt2());
                }
                
            }

            // The range is redrawn only when the flag flips, since the flag only changes the grid
            // type.
            if (previousState != _isCursorInRange)
                SetMovementRange();
        }

        /// <summary>
        /// Draws one commander's zone of control, tinted by threat level when the local side has
        /// close scouting detail on it and a partnered commander is selected.
        /// </summary>
        private void ShowZoneOfControlOnCommander(ICommanderState state)
        {
            var position = state.Position.ToInt2();
            var localPlayer = _facade.Teams.LocalTeamInControl?.Id ?? -1;
            var friendly = state.TeamId == localPlayer;

            // Commanders whose tile does not have fog value 255 get no zone.
            if (_fogManager.GetFog(position.x, position.y) != 255)
            {
                return;
            }

            // Hide the Threat Level of commanders that do not have information about our Player Commander
            var teamDetailLevelOnSelectedCommander = _selectionHandler.SelectedCommander != null 
                                                     && _facade.Teams.IsInPartnership(_selectionHandler.SelectedCommander.TeamId, localPlayer)
                                                     && _facade.CalculateScoutingDetailLevel(position.ToVector2Int(), _facade.Teams.Get(localPlayer)).level 
                                                     >= SongsOfConquest.Client.Gamestate.Facade.ScoutingDetailLevel.Close;

            // The first zone point is passed as the centre, so the array needs at least one point.
            var zoneOfControlPoints = _facade.Commanders.GetZoneOfControlPoints(localPlayer, state.Id).ToArray();

            // Otherwise friendly zones are white and all other zones use the unknown-threat
            // colour.
            if (teamDetailLevelOnSelectedCommander)
            {
                var threatLevelPayload = _facade.Commanders.GetThreatLevel(state.Id, _selectionHandler.SelectedCommander.Id);
                _grid.Set(zoneOfControlPoints[0], zoneOfControlPoints, GridType.ZoneOfControl, threatLevelPayload.threatLevel.GetColor(USE_THREAT_LEVEL_COLOR));
            }
            else
            {
                _grid.Set(zoneOfControlPoints[0], zoneOfControlPoints, GridType.ZoneOfControl, friendly ? _friendlyZoneOfControlColor : ColorUtilities.ThreatLevelColors.Unknown);
            }

            // Lets the next RefreshGrid push this zone to the grid.
            _didUpdateGrid = true;
        }

        private void SetInfoModeOn()
        {
            _isInfoModeEnabled = true;
            _stateMachine.ChangeState(_stateMachine.CurrentStateType);
        }

        private void SetInfoModeOff()
        {
            _isInfoModeEnabled = false;
            _stateMachine.ChangeState(_stateMachine.CurrentStateType);
        }

        private void HandleEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            // Each claim event rebuilds the movement range from current state.
            SetMovementRange();
        }

        private void HandleCommanderStatisticsChanged(int obj)
        {
            // Each statistics change rebuilds the movement range from current state.
            SetMovementRange();
        }
    }
}
