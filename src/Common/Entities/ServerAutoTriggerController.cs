/*
 * Server scheduler that runs registered auto triggers. Nothing runs until all clients report an
 * adventure-state sync. After that, each tick lowers a half-second timer; on expiry, pending
 * triggers still left are fired together, the pending list is refilled from every registered
 * trigger, and the team commander cache is rebuilt. Between expiries each tick fires up to eight
 * pending triggers from the front. Firing a trigger calls it once for each cached team in its
 * turn, and a killed team fires every registered trigger at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities
{
    public interface IServerAutoTriggerController
    {
        void Register(IAutoTrigger trigger);
        void Unregister(IAutoTrigger trigger);
    }

    public class ServerAutoTriggerController : IServerAutoTriggerController, ITickable, IInitializable, IDisposable
    {
        private readonly IServerAdventureFacade _adventureFacade;
        
        private const float triggerDelayInSeconds = 0.5f;
        private const int triggerBatchSize = 8;
        
        private readonly List<IAutoTrigger> _triggerQueue = new();
        private readonly List<IAutoTrigger> _triggersWaitingToBeTriggered = new();
        /// <summary>
        /// Maps each team to its living commander ids, ordered last used wielder first, then by
        /// birth number, then by id; TryTrigger tries commanders in this order.
        /// </summary>
        private readonly Dictionary<int, AutoTriggerTeamData> _teamCommanderCache = new();
        private bool _haveAllClientsSynced;
        private float _timer;
        
        public ServerAutoTriggerController(IServerAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
            
            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete += WaitForIt;
            _adventureFacade.Commands.OnNewRound += HandleNewRound;
            UpdateTeamCommanderCache();
        }

        private void UpdateTeamCommanderCache()
        {
            foreach (var team in _adventureFacade.Teams.All)
            {
                // Example: living commanders 4 (birth 2), 9 (birth 3, last used) and 12 (birth 1)
                // give [9, 12, 4].
                var array = _adventureFacade.Commanders
                    .GetForTeam(team.Id)
                    .Where(x => x.IsAlive)
                    .OrderBy(x => x.Id == team.LastUsedWielderId ? 0 : 99)
                    .ThenBy(x => x.BirthNumber)
                    .ThenBy(x => x.Id)
                    .Select(x => x.Id)
                    .ToArray();

                _teamCommanderCache[team.Id] = new AutoTriggerTeamData
                {
                    TeamId = team.Id,
                    CommanderIds = array
                };
            }
        }

        private void HandleNewRound(OnNewRoundPayload payload)
        {
            // With no registered triggers the round is ignored, including the cache refresh and
            // the countdown.
            if (_triggerQueue.Count == 0)
            {
                return;
            }
            
            UpdateTeamCommanderCache();
            
            foreach (var trigger in _triggerQueue)
            {
                trigger.HandleNewTurn();
            }
        }

        private void WaitForIt()
        {
            _haveAllClientsSynced = true;
        }

        #region ITickable

        public void Tick()
        {
            if (!_haveAllClientsSynced)
            {
                return;
            }

            UpdateTriggerTimer();

            if (_triggersWaitingToBeTriggered.Count > 0)
            {
                // Up to eight per tick; TryFireNextTrigger returns early once the list is empty.
                for (int i = 0; i < triggerBatchSize; ++i)
                {
                    TryFireNextTrigger();
                }
            }
        }

        private void UpdateTriggerTimer()
        {
            if (_triggerQueue.Count == 0)
            {
                return;
            }
            
            // The timer starts at 0, so the first synced tick with registered triggers expires it
            // immediately.
            _timer -= Time.deltaTime;
            if (_timer > 0)
            {
                return;
            }

            _timer = triggerDelayInSeconds;
            
            // Triggers not yet reached by the small batches are fired together before the refill,
            // so everything queued at one expiry is tried before the next.
            if (_triggersWaitingToBeTriggered.Count > 0)
            {
                TriggerAllTriggers(_triggersWaitingToBeTriggered);
            }
            
            _triggersWaitingToBeTriggered.Clear();
            _triggersWaitingToBeTriggered.AddRange(_triggerQueue);
            UpdateTeamCommanderCache();
        }
        
        private void TryFireNextTrigger()
        {
            if (_triggersWaitingToBeTriggered.Count == 0)
            {
                return;
            }

            var trigger = _triggersWaitingToBeTriggered[0];
            // Taking from index 0 fires triggers in the order they were copied from _triggerQueue,
            // which is registration order.
            _triggersWaitingToBeTriggered.RemoveAt(0);
            
            TriggerSpecificTrigger(trigger);
        }

        /// <summary>
        /// Iterating from the end means an entry removed during its own TryTrigger does not shift
        /// indices that are still unvisited.
        /// </summary>
        private void TriggerAllTriggers(IReadOnlyList<IAutoTrigger> list)
        {
            // trigger can remove itself from the list after being triggered
            for (int i = list.Count - 1; i >= 0; --i)
            {
                TriggerSpecificTrigger(list[i]);
            }
        }

        private void TriggerSpecificTrigger(IAutoTrigger trigger)
        {
            foreach (var data in _teamCommanderCache.Values)
            {
                // Only teams in their current turn fire, and with several such teams the trigger
                // is tried once per team.
                if (_adventureFacade.Teams.IsInCurrentTurn(data.TeamId))
                {
                    trigger.TryTrigger(data.TeamId, data.CommanderIds);
                }
            }
        }

        #endregion

        #region IServerAutoTriggerController

        public void Register(IAutoTrigger trigger)
        {
            _triggerQueue.Add(trigger);
        }

        public void Unregister(IAutoTrigger trigger)
        {
            // Removing from both lists keeps a disposed trigger out of a pending batch.
            _triggerQueue.Remove(trigger);
            _triggersWaitingToBeTriggered.Remove(trigger);
        }

        #endregion

        #region IInitializable

        /// <summary>
        /// OnTeamKilled is subscribed here, while the sync and new-round events are subscribed in
        /// the constructor.
        /// </summary>
        public void Initialize()
        {
            _adventureFacade.Commands.OnTeamKilled += HandleTeamKilled;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete -= WaitForIt;
            _adventureFacade.Commands.OnTeamKilled -= HandleTeamKilled;
            
            _triggerQueue.Clear();
            _triggersWaitingToBeTriggered.Clear();
        }

        #endregion

        private void HandleTeamKilled(int teamId)
        {
            // A killed team causes every registered trigger to be tried right away, outside the
            // timer and batches.
            TriggerAllTriggers(_triggerQueue);
        }
    }
}
