/*
 * Runs a countdown on the server that forces the current human teams to end their turn when their
 * time runs out. The timer is recomputed when all clients finish syncing, when a new turn starts
 * and when map settings change. Each reset takes the largest allowance among the human teams and
 * broadcasts the remaining seconds. Tick, called every frame, counts down only while
 * IsSystemActive holds and at least one human team is present. On the frame the timer crosses zero
 * it sends a force-end command and an end-turn network message. While time remains it rebroadcasts
 * the remaining time about every ten seconds. A team that times out alone gets a strike, which
 * shortens its next allowance until ClearTimeOutStrike lifts it.
 */
using System.Globalization;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = System.Random;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Adds one call to the Zenject lifecycle hooks: lifting a team's time-out strike so that its
    /// next turn time comes from the full formula again.
    /// </summary>
    public interface IAdventureTurnTimerManager: IInitializable, IDisposable
    {
        void ClearTimeOutStrike(int teamId);
    }

    public class AdventureTurnTimerManager : IAdventureTurnTimerManager, ITickable
    {
        /// <summary>
        /// Used as both identifiers of the sync message. Its payload is the remaining seconds as
        /// UTF-8 text in invariant-culture format.
        /// </summary>
        public const string TurnTimerSyncMessageIdentifier = "AdvTurnTimerSync";
        /// <summary>
        /// Used as both identifiers of the force-end broadcast. Its payload is the affected team
        /// ids joined by commas.
        /// </summary>
        public const string EndedTurnMessageIdentifier = "AdvTurnTimerEndTurn";
        private readonly IServerAdventureFacade _adventureFacade;
        private readonly INetworkServer _networkServer;
        /// <summary>
        /// Ids of teams that timed out while they were the only human team counting down. Being a
        /// set, a repeat strike does not duplicate an entry.
        /// </summary>
        private ISet<int> _teamsWithTimeOutStrikes;
        /// <summary>
        /// Starts at float.MaxValue, so subtracting frame times cannot bring it to zero before
        /// ResetTimer assigns a real allowance.
        /// </summary>
        private float _timeUntilForceEndTurn = float.MaxValue;
        private float _timeUntilPeriodicSyncMessage = float.MaxValue;

        [Inject]
        public AdventureTurnTimerManager(IServerAdventureFacade adventureFacade, INetworkServer networkServer)
        {
            _adventureFacade = adventureFacade;
            _networkServer = networkServer;
            _teamsWithTimeOutStrikes = new HashSet<int>();
        }

        public void Initialize()
        {
            // Every event that can change the allowance calls ResetTimer. Dispose must remove
            // these same three handlers.
            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete += HandleAllClientsSynced;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnMapSettingsUpdated += HandleMapSettingsUpdated;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete -= HandleAllClientsSynced;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnMapSettingsUpdated -= HandleMapSettingsUpdated;
        }

        private void HandleAllClientsSynced()
        {
            ResetTimer();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            ResetTimer();
        }

        private void HandleMapSettingsUpdated()
        {
            ResetTimer();
            Debug.Log($"Map settings updated, turn timer reset to {_timeUntilForceEndTurn}");
        }

        private void ResetTimer()
        {
            // Takes the largest allowance among the human teams, so teams with 90 and 150 seconds
            // both get 150. DefaultIfEmpty keeps Max from throwing when there are no human teams
            // and leaves the timer at float.MaxValue.
            _timeUntilForceEndTurn = _adventureFacade.Teams
                .CurrentTeams.Where(t => t.IsHumanPlayer())
                .Select(CalculateTurnTimeForTeam).DefaultIfEmpty(float.MaxValue).Max();

            SendTurnTimeSyncMessages();
        }

        private float CalculateTurnTimeForTeam(ITeamState team)
        {
            var teamId = team.Id;
            float turnTime;
            if (_teamsWithTimeOutStrikes.Contains(teamId))
            {
                // A team with a strike gets the smaller of the penalty time and the cap. For
                // example, penalty 45 and cap 120 give 45, before the clamp below.
                turnTime = Math.Min(
                    _adventureFacade.MapSettings.TurnTimeIfPreviouslyTimedOut,
                    _adventureFacade.MapSettings.TurnTimeMax
                );
            }
            else
            {
                // Base time plus per-unit amounts for living commanders, owned towns and owned
                // settlements. Settlements use the TurnTimePerTown rate. Example: base 60, 15 per
                // commander with 2 alive, and 10 per town with 1 town and 2 settlements gives 60 +
                // 30 + 10 + 20 = 120.
                turnTime =
                    _adventureFacade.MapSettings.TurnTimeBase +
                    _adventureFacade.MapSettings.TurnTimePerCommander *
                    _adventureFacade.Commanders.GetForTeam(teamId).Count(c => c.IsAlive) +
                    _adventureFacade.MapSettings.TurnTimePerTown *
                    _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town).Count() +
                    _adventureFacade.MapSettings.TurnTimePerTown *
                    _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement).Count();
            }

            // A cap below 30 counts as no cap (int.MaxValue). This keeps the clamp's upper bound
            // from falling below its lower bound of 30, which would make Math.Clamp throw.
            // Example: cap 0 and a computed 20 give 30.
            var maxOrIntMax = _adventureFacade.MapSettings.TurnTimeMax >= 30 ? _adventureFacade.MapSettings.TurnTimeMax : int.MaxValue;
            return Math.Clamp(turnTime, 30, maxOrIntMax);
        }

        public void Tick()
        {
            // Returns before the decrement, so the countdown pauses rather than runs while the
            // system is inactive, such as while any team is in battle.
            if (!IsSystemActive(_adventureFacade))
            {
                return;
            }


            var teams = _adventureFacade.Teams.CurrentTeams.Where(t => t.IsHumanPlayer()).ToArray();
            if (teams.Length == 0)
            {
                return;
            }

            // Comparing the old and new values fires the force-end only on the frame that crosses
            // zero. Later ticks keep subtracting but do not fire again until ResetTimer restores a
            // positive value.
            float oldTimeUntilForceEndTurn = _timeUntilForceEndTurn;
            _timeUntilForceEndTurn -= Time.deltaTime;
            if (oldTimeUntilForceEndTurn > 0 && _timeUntilForceEndTurn <= 0 )
            {
                // A strike is given only when one human team was counting down. When several teams
                // share the timer, none is marked.
                if (teams.Length == 1)
                {
                    _teamsWithTimeOutStrikes.Add(teams[0].Id);
                    Debug.Log($"Team {teams[0].Id} took too long and now has a time out strike");
                }
                var teamsArray = teams.Select(t => t.Id).ToArray();
                _adventureFacade.Commands.ForceEndTurn(teamsArray);

                // Tells every client which teams were forced to end, for example the payload
                // "2,5".
                _networkServer.SendAll(new NetworkMessage(EndedTurnMessageIdentifier, EndedTurnMessageIdentifier,
                        Encoding.UTF8.GetBytes(string.Join(",", teamsArray)), _networkServer.ShouldCompressMessages));

                Debug.Log($"Teams {string.Join(",", teams.Select(t => t.Id))} took too long on round {_adventureFacade.Teams.CurrentRound}");
            }

            // Periodic syncs stop once time has run out, so clients get no negative remaining
            // times.
            if (_timeUntilForceEndTurn > 0)
            {
                _timeUntilPeriodicSyncMessage -= Time.deltaTime;
                if (_timeUntilPeriodicSyncMessage <= 0)
                {
                    SendTurnTimeSyncMessages();
                }
            }
        }

        private void SendTurnTimeSyncMessages()
        {
            // Each send restarts the 10-second interval, so event-driven resets also push back the
            // next periodic sync.
            _timeUntilPeriodicSyncMessage = 10;
            _networkServer.SendAll(new NetworkMessage(TurnTimerSyncMessageIdentifier, TurnTimerSyncMessageIdentifier,
                    Encoding.UTF8.GetBytes(_timeUntilForceEndTurn.ToString(CultureInfo.InvariantCulture)), _networkServer.ShouldCompressMessages));
        }

        /// <summary>
        /// Static so other code can check the same conditions. It needs turn times enabled, the
        /// game started, more than one human-controlled team, and every team's turn data reporting
        /// no battle. Null turn data makes the comparison false, which deactivates the system.
        /// </summary>
        public static bool IsSystemActive(ICommonAdventureFacade adventureFacade)
        {
            return adventureFacade.MapSettings.TurnTimesEnabled &&
                   adventureFacade.IsGameStarted &&
                   adventureFacade.Teams.HumanControlledTeamsCount > 1 &&
                   adventureFacade.Teams.All.All(t => adventureFacade.Teams.GetTurnData(t.Id)?.IsCurrentlyInBattle == false);

        }

        /// <summary>
        /// Removing an id that has no strike does nothing. The cleared team's allowance changes
        /// only at the next ResetTimer.
        /// </summary>
        public void ClearTimeOutStrike(int teamId)
        {
            _teamsWithTimeOutStrikes.Remove(teamId);
        }
    }
}
