/*
 * Turns executed command responses into win-condition requests for whichever win conditions the
 * map lists. Evaluate runs the LastTeamStanding check, which queues a request on any team kill,
 * and the Beacons check; other conditions are ignored. Beacon victory has two paths chosen by the
 * configured roundsToHold. When it is nonzero, each turn end compares a partnership's recorded
 * claim round with the current round. When it is zero, a claim wins at once if the new owner's
 * partnership holds enough beacons. The static helpers maintain that recorded round and compute
 * the beacon threshold.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Server.Adventure
{
    public class WinConditionEvaluator : IWinConditionEvaluator
    {
        private ICommonAdventureFacade _adventureFacade;
        private IGameConfig _gameConfig;

        public WinConditionEvaluator(
            ICommonAdventureFacade adventureFacade,
            IGameConfig gameConfig)
        {
            _adventureFacade = adventureFacade ?? throw new ArgumentNullException(nameof(adventureFacade));
            _gameConfig = gameConfig ?? throw new ArgumentNullException(nameof(gameConfig));


        }

        public void Evaluate(Queue<ICommandRequest> requestQueue, ICommandResponse r)
        {
            // Conditions are read from the map on every response; a condition listed twice would
            // be evaluated twice.
            AdventureWinCondition[] winConditions = _adventureFacade.Level.GetMap().Metadata.WinConditions;
            
            // get each win condition that is valid for this map and evaluate its state to see if we should issue a win
            foreach (AdventureWinCondition winCondition in winConditions)
            {
                switch (winCondition)
                {
                    case AdventureWinCondition.LastTeamStanding:
                        EvaluateLastTeamStandingCondition(requestQueue, r);
                        break;
                    case AdventureWinCondition.Beacons:
                        EvaluateBeaconWinCondition(requestQueue, r);
                        break;
                }
            }
        }

        private void EvaluateLastTeamStandingCondition(Queue<ICommandRequest> requestQueue, ICommandResponse response)
        {
            // Any team kill queues the request, and the request carries no team; deciding whether
            // one team remains is left to that command.
            if (response is KillTeamCommand.Response teamKillResponse)
            {
                requestQueue.Enqueue(new LastTeamStandingWinConditionCommand.Request());
            }
        }

        private void EvaluateBeaconWinCondition(Queue<ICommandRequest> requestQueue, ICommandResponse response)
        {
            switch (response)
            {
                case EndAdventureTurnCommand.Response endTurnResponse:
                    HandleEndAdventureTurnCommandResponse(requestQueue, endTurnResponse);
                    break;
                case ClaimMapEntityCommand.Response claimResponse:
                    HandleClaimMapEntityCommandResponse(requestQueue, claimResponse);
                    break;
            }
        }

        private void HandleEndAdventureTurnCommandResponse(Queue<ICommandRequest> requestQueue, EndAdventureTurnCommand.Response endTurnResponse)
        {
            // Falls back to 3 rounds when the config key has no value.
            int roundsToHold = _gameConfig.GetValue("gameModes.beacons.roundsToHold", 3);

            foreach (AdventureTurnTeamData team in endTurnResponse.NewTurn.Teams)
            {
                // Dead and neutral teams cannot trigger a beacon win.
                if (!team.IsAlive || _adventureFacade.Teams.Get(team.TeamId).GetIsNeutral())
                {
                    continue;
                }
                
                IPartnershipState partnership = _adventureFacade.Teams.GetPartnershipByTeamId(team.TeamId);

                // A partnership only has a recorded round while it holds enough beacons;
                // UpdateBeaconVictoryStatusForAllPartnerships sets and clears it.
                if (partnership.RoundWhenClaimedEnoughBeaconsForVictory.HasValue)
                {
                    // the beacons must have been held for the configured number of rounds
                    if (_adventureFacade.Teams.CurrentRound >= partnership.RoundWhenClaimedEnoughBeaconsForVictory.Value + roundsToHold)
                    {
                        requestQueue.Enqueue(new BeaconWinConditionCommand.Request(partnership.Id));
                        // Stops after the first win, so at most one beacon win request is queued
                        // per turn end.
                        break;
                    }
                }
            }
        }
        
        private void HandleClaimMapEntityCommandResponse(Queue<ICommandRequest> requestQueue, ClaimMapEntityCommand.Response claimResponse)
        {
            int roundsToHold = _gameConfig.GetValue("gameModes.beacons.roundsToHold", 3);
            
            // This immediate path runs only when no holding period is configured; otherwise the
            // turn-end path decides.
            if (roundsToHold != 0) return;// skip
            if (_adventureFacade.Teams.Get(claimResponse.NewTeamId).GetIsNeutral()) return;
            
            // Counts beacons owned by the whole partnership of the claiming team, not just that
            // team.
            IMapEntity[] teamBeacons = _adventureFacade.MapEntities.GetAllPartnershipOwnedEntitiesOfType(
                claimResponse.NewTeamId, (ushort)AdventureMapEntities.Beacon).ToArray();
            if (teamBeacons.Length >= BeaconsNeededForVictory(_adventureFacade, _gameConfig))
            {
                // they win!
                IPartnershipState partnership = _adventureFacade.Teams.GetPartnershipByTeamId(claimResponse.NewTeamId);
                requestQueue.Enqueue(new BeaconWinConditionCommand.Request(partnership.Id));
            }
        }

        /// <summary>
        /// Static so it can be called without an evaluator instance. It keeps
        /// RoundWhenClaimedEnoughBeaconsForVictory current for every partnership.
        /// </summary>
        public static void UpdateBeaconVictoryStatusForAllPartnerships(ICommonAdventureFacade adventureFacade, IGameConfig gameConfig)
        {
            int neededForVictory = BeaconsNeededForVictory(adventureFacade, gameConfig);
            
            foreach (IPartnershipState teamData in adventureFacade.Teams.GetAllPartnerships())
            {
                IMapEntity[] teamBeacons = adventureFacade.MapEntities.GetAllPartnershipOwnedEntitiesOfType(
                    teamData, (ushort)AdventureMapEntities.Beacon).ToArray();
                if (teamBeacons.Length >= neededForVictory)
                {
                    // A round already recorded is kept while the partnership stays at or above the
                    // threshold, so the holding period keeps counting from the first qualifying
                    // round.
                    if (teamData.RoundWhenClaimedEnoughBeaconsForVictory == null)
                    {
                        // they weren't eligible before, so mark 'claiming' the beacons right now
                        teamData.RoundWhenClaimedEnoughBeaconsForVictory = adventureFacade.RoundNumber;
                    }
                }
                else
                {
                    // Dropping below the threshold clears the round, so reaching it again later
                    // restarts the hold.
                    teamData.RoundWhenClaimedEnoughBeaconsForVictory = null;
                }
            }
        }

        public static int BeaconsNeededForVictory(ICommonAdventureFacade adventureFacade, IGameConfig gameConfig)
        {
            float percentage = gameConfig.GetBeaconsClaimPercentage();
            
            // Rounds up. For example, 7 beacons at 0.5 gives 3.5, so 4 are needed. With no beacons
            // on the map the result is 0, which any count meets.
            return Mathf.CeilToInt(adventureFacade.MapEntities.GetAllOfType((ushort)AdventureMapEntities.Beacon).Count() * percentage);
        }
    }
}
