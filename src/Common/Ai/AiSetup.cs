/*
 * When the server adventure raises OnSetup for a new game, gives each commander standing on a
 * team's spawn point the AI behaviors set for that spawn point. Initialize subscribes to OnSetup
 * and Dispose unsubscribes. If the data registry is not empty, this is logged as an error and the
 * registry is cleared first. For each team, spawn points with that team's id are matched to a
 * commander at the same position, and a behavior command request is sent through the command
 * processor. Other setup reasons do nothing.
 */
using System;
using System.Linq;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AiSetup : IAiSetup, IInitializable, IDisposable
    {
        [Inject] private IServerAdventureFacade _serverAdventureFacade;
        
        [Inject] private ICommandProcessor _commandProcessor;
        
        [Inject] private IAiDataRegistry _dataRegistry;

        [Inject] public AiSetup()
        {
        }

        private void SetupAdventure(SetupReason reason)
        {
            if (reason == SetupReason.NewGame)
            {
                // The registry is cleared so the new game's AI data starts from empty instead of
                // mixing with earlier data.
                if (!_dataRegistry.IsEmpty())
                {
                    UnityEngine.Debug.LogError("AI failed to setup new game since the " + _dataRegistry.GetType().Name + " contains data already. Will attempt to clear it and populate with new data as fallback");
                    _dataRegistry.Clear();
                }
                
                foreach (ITeamState teamState in _serverAdventureFacade.Teams.All)
                {
                    foreach (var spawnPointInfo in _serverAdventureFacade.Level.GetAllSpawnPoints()
                                 .Where(x => x.TeamId == teamState.Id).ToList())
                    {
                        // FirstOrDefault means that if several commanders share a spawn position,
                        // only the first one found gets the behaviors.
                        var wielder = _serverAdventureFacade.Commanders.All.FirstOrDefault(x =>
                            x.Position == spawnPointInfo.SpawnPosition);

                        // A spawn point with no commander on it is logged and skipped, and the
                        // loop carries on with the rest.
                        if (wielder == null)
                        {
                            UnityEngine.Debug.LogWarning($"Could not find a wielder for spawn point at {spawnPointInfo.SpawnPosition}. This should probably never happen.");
                            continue;
                        }

                        // Behaviors are copied into a new array for the request rather than
                        // sharing the spawn point's sequence.
                        _commandProcessor.SendRequest(new AiSetCommanderBehaviorCommand.Request()
                        {
                            CommanderId = wielder.Id,
                            Behaviors = spawnPointInfo.AiBehaviors.ToArray()
                        });
                    }
                }
            }
        }

        private void HandleSetup(SetupReason reason)
        {
            SetupAdventure(reason);
        }

        public void Initialize()
        {
            _serverAdventureFacade.OnSetup += HandleSetup;
        }

        public void Dispose()
        {
            _serverAdventureFacade.OnSetup -= HandleSetup;
        }
    }
}
