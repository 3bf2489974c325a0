/*
 * Records every valid commander path for debugging, grouped by team and then by commander id. Each
 * commander-moved event converts the path's tiles to world positions, lifts them slightly and
 * appends them as a new path. Team and commander entries are created the first time they are
 * needed. GetForTeam returns the stored list itself, or a new empty list for unknown teams.
 * Initialize subscribes; Dispose unsubscribes and clears all history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Adventure.Debugging
{
    public class CommanderMovementDebugHistory
    {
        public int CommanderId;
        public List<CommanderMovementDebugPath> Paths = new List<CommanderMovementDebugPath>();
    }

    public class CommanderMovementDebugPath
    {
        public List<Vector3> Points = new List<Vector3>();
    }
    
    public class AdventureMovementHistoryDebugManager : IInitializable, IDisposable
    {
        private ICommonAdventureFacade _facade;
        private ICartographyConverter _cartographyConverter;
        /// <summary>
        /// Maps team id to one history per commander. Entries only grow until Dispose clears them.
        /// </summary>
        private Dictionary<int, List<CommanderMovementDebugHistory>> _commanderMovements = new Dictionary<int, List<CommanderMovementDebugHistory>>();

        public AdventureMovementHistoryDebugManager(
            ICommonAdventureFacade facade,
            ICartographyConverter cartographyConverter)
        {
            _facade = facade;
            _cartographyConverter = cartographyConverter;
        }

        public void Initialize()
        {
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
        }

        public List<CommanderMovementDebugHistory> GetForTeam(int teamId)
        {
            if (!_commanderMovements.TryGetValue(teamId, out var history))
            {
                // This empty list is not stored, so adding to it records nothing.
                return new List<CommanderMovementDebugHistory>();
            }
            
            // Returns the live list, so later moves appear in it and changes by the caller alter
            // the stored history.
            return history;
        }

        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            // Invalid paths are dropped without creating team or commander entries.
            if (payload.path.GetIsValid())
            {
                List<CommanderMovementDebugHistory> histories = null;

                if (!_commanderMovements.ContainsKey(payload.commander.TeamId))
                {
                    histories = new List<CommanderMovementDebugHistory>();
                    _commanderMovements.Add(payload.commander.TeamId, histories);
                }
                else
                {
                    histories = _commanderMovements[payload.commander.TeamId];
                }

                // Linear search by commander id, which keeps at most one history per commander
                // within a team.
                CommanderMovementDebugHistory history = histories.FirstOrDefault(x => x.CommanderId == payload.commander.Id);
                if (history == null)
                {
                    history = new CommanderMovementDebugHistory()
                    {
                        CommanderId = payload.commander.Id
                    };
                    histories.Add(history);
                }

                var path = new CommanderMovementDebugPath()
                {
                    Points = ConvertPathToPoints(payload.path)
                };
                history.Paths.Add(path);
            }
        }

        private List<Vector3> ConvertPathToPoints(PathNode[] path)
        {
            return path.Select(x =>
            {
                var position = _cartographyConverter.PointToWorld(x.point);
                // Lifts each point by 0.1 on y above its tile's world position.
                position.y += 0.1f;
                return position.ToVector3();
            }).ToList();
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            _commanderMovements.Clear();
        }
    }
}
