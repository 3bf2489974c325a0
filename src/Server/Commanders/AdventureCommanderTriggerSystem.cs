/*
 * Evaluates area-distance triggers between an interacting commander and other commanders, in both
 * directions. A nearby commander's enabled AreaDistance trigger can fire on the interactor, and
 * the interactor's own trigger can fire on the nearby commander. CanTrigger is a read-only check
 * over every commander of every team. TryTrigger scans the tiles in a fixed circle, gathers
 * results into two instance collections, sorts them by distance and appends the trigger
 * controller's commands to the response builder. Those collections are shared per instance and
 * cleared at the start of each TryTrigger call.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Server.Commanders
{
    public class AdventureCommanderTriggerSystem : ITriggerSystemEntry
    {
        private readonly ICommonAdventureFacade _facade;
        private readonly IServerComponentTriggerController _triggerController;
        /// <summary>
        /// Sets the scan radius for TryTrigger only. A commander outside the tiles returned for
        /// radius 4 is never visited there, even if its trigger Distance is larger, whereas
        /// CanTrigger checks all commanders regardless of radius.
        /// </summary>
        private const float MaximumTriggerDistance = 4f;

        /// <summary>
        /// Makes sure each commander is evaluated once per TryTrigger call, even when it is
        /// returned for several scanned points.
        /// </summary>
        private HashSet<ICommanderState> _alreadyCheckedCommanders = new HashSet<ICommanderState>();
        private List<TriggerResult> _triggerResults = new List<TriggerResult>();

        public AdventureCommanderTriggerSystem(ICommonAdventureFacade facade, IServerComponentTriggerController triggerController)
        {
            _facade = facade;
            _triggerController = triggerController;
        }

        public bool CanTrigger(int interactorId, Vector2Int position)
        {
            var triggeringCommander = _facade.Commanders.Get(interactorId);

            // The interactor's enabled AreaDistance triggers are materialized once because they
            // are re-enumerated for every commander of every team. A null Triggers list becomes an
            // empty sequence.
            var commanderTriggers = triggeringCommander.Triggers != null ? 
                triggeringCommander.Triggers.Where(t => t.Type == CommanderTriggerType.AreaDistance && t.State == CommanderTriggerState.Enabled).ToArray() : 
                Enumerable.Empty<CommanderTriggerData>();

            return _facade.Teams.All.Any(team => CanTriggerOnAnyCommanderInTeam(triggeringCommander, commanderTriggers, team, position));
        }

        private bool CanTriggerOnAnyCommanderInTeam(ICommanderState commander, IEnumerable<CommanderTriggerData> commanderTriggers, ITeamState team, Vector2Int triggerPosition)
        {
            foreach(var otherCommander in _facade.Commanders.GetForTeam(team.Id))
            {
                // Distance is measured from the requested position, not from the interactor's
                // stored Position.
                var distance = _facade.Level.DistancePythagorean(triggerPosition, otherCommander.Position);

                // First direction: the interactor's own trigger is within range and the controller
                // accepts the other commander as the interacting party.
                if(commanderTriggers.Any(ctd => distance <= ctd.Distance && _triggerController.CanTriggerCommander(otherCommander, ctd).Success))
                {
                    return true;
                }

                // Second direction: the other commander's trigger is within range and the
                // controller accepts the interactor.
                if(otherCommander.Triggers is not null && otherCommander.Triggers.Any(ctd => 
                    ctd.Type == CommanderTriggerType.AreaDistance && ctd.State == CommanderTriggerState.Enabled && distance <= ctd.Distance && _triggerController.CanTriggerCommander(commander, ctd).Success))
                {
                    return true;
                }
            }

            return false;
        }

        public void TryTrigger(int interactorId, Vector2Int position, Vector2Int startPosition, IAbstractCommandResponseBuilder responseBuilder)
        {
            // Clears the previous call's state; without this, commanders checked last time would
            // be skipped and old results would fire again.
            _alreadyCheckedCommanders.Clear();
            _triggerResults.Clear();

            var pointsWithinRange = GetPointsWithinRange(position, MaximumTriggerDistance);
            var commanderState = _facade.Commanders.Get(interactorId);

            for (int i = 0; i < pointsWithinRange.Length; i++) 
            {
                var point = pointsWithinRange[i];
                var triggerResults = GetSuccessfulTriggersAtPoint(commanderState, position, point);
                _triggerResults.AddRange(triggerResults);
            }
            
            // LINQ OrderBy is stable, so nearest triggers emit commands first and ties keep scan
            // order. For example, results at 3.0 and 1.4 emit the 1.4 one first.
            foreach (var result in _triggerResults.OrderBy(x => x.Distance))
            {
                _triggerController
                    .GetTriggerCommandsForCommander(result.Delay, result.InteractingCommander, result.TriggerCommander, TriggerExecutedCommand.TriggerSource.CommanderAreaTrigger, GetRandomSeed(interactorId, result.TriggerCommander.Id))
                    .AddToResponseBuilder(responseBuilder);
            }
        }

        private IEnumerable<TriggerResult> GetSuccessfulTriggersAtPoint(ICommanderState interactingCommander, Vector2Int interactingCommanderPosition, int2 point)
        {
            IEnumerable<TriggerResult> successfullTriggers = Enumerable.Empty<TriggerResult>();
            if (interactingCommander is null)
                return successfullTriggers;

            var currentCommander = GetCommanderAt(interactingCommander.TeamId, point.ToVector2Int());
            // Skips empty tiles and the interactor itself. HashSet.Add returns false for a
            // commander already seen, and it marks the commander as checked in the same step.
            if (currentCommander == null || object.ReferenceEquals(currentCommander, interactingCommander) 
                || !_alreadyCheckedCommanders.Add(currentCommander))
            {
                return successfullTriggers;
            }

            var results = new List<TriggerResult>();
            // Checks the nearby commander's triggers with the interactor as the interacting party,
            // using the requested position as the interactor's location.
            if (currentCommander.Triggers is { Length: > 0 })
            {
                foreach (var areaTrigger in currentCommander.Triggers.Where(x =>
                             x.Type == CommanderTriggerType.AreaDistance &&
                             x.State == CommanderTriggerState.Enabled))
                {
                    CheckAreaTrigger(interactingCommander, interactingCommanderPosition, currentCommander,
                        currentCommander.Position, areaTrigger, results);
                }
            }

            // Roles are reversed here, so a single pair can yield results in both directions.
            if (interactingCommander.Triggers is { Length: > 0 })
            {
                foreach (var areaTrigger in interactingCommander.Triggers.Where(x =>
                             x.Type == CommanderTriggerType.AreaDistance &&
                             x.State == CommanderTriggerState.Enabled))
                {
                    CheckAreaTrigger(currentCommander, currentCommander.Position, interactingCommander,
                        interactingCommanderPosition, areaTrigger, results);
                }
            }

            return results;
        }
        
        private void CheckAreaTrigger(ICommanderState interactingCommander, Vector2Int interactingCommanderPosition,
            ICommanderState triggerCommander, Vector2Int triggerCommanderPosition, CommanderTriggerData areaTrigger, List<TriggerResult> results)
        {
            var distance = _facade.Level.DistancePythagorean(interactingCommanderPosition, triggerCommanderPosition); 
            // The bound is inclusive: with Distance 3, a measured distance of exactly 3.0 still
            // fires.
            if (distance <= areaTrigger.Distance)
            {
                if (_triggerController.CanTriggerCommander(interactingCommander, areaTrigger).Success)
                {
                    results.Add(new TriggerResult()
                    {
                        Delay = areaTrigger.Delay,
                        Distance = distance,
                        TriggerCommander = triggerCommander,
                        InteractingCommander = interactingCommander,
                    });
                }
            }
        }

        private int GetRandomSeed(int interactorId, int triggerCommanderId)
        {
            // Adds the three values, so swapping the two ids gives the same seed; for example,
            // 1000 + 7 + 3 = 1010 either way. In the reversed direction the trigger commander is
            // the interactor itself, so both id terms come from it.
            return _facade.InstanceRandomSeed + triggerCommanderId + interactorId;
        }

        private int2[] GetPointsWithinRange(Vector2Int point, float range)
        {
            return _facade.Level.PointsInCircle(point, range);
        }

        private ICommanderState GetCommanderAt(int teamId, Vector2Int point)
        {
            return _facade.Commanders.GetAtPoint(teamId, point);
        }
        
        /// <summary>
        /// Pairs one firing trigger with its delay and measured distance; the distance is used only
        /// for ordering.
        /// </summary>
        private struct TriggerResult
        {
            public int Delay;
            public ICommanderState InteractingCommander;
            public ICommanderState TriggerCommander;
            public float Distance;
        }
    }
}
