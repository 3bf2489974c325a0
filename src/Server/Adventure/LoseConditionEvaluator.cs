/*
 * Turns executed command responses into lose-condition follow-up requests for the teams they
 * affect. Evaluate matches the response type (battle finalized, commander state changed, map
 * entity claimed, destroyed or created, adventure turn ended) and works out which team ids are
 * involved. It appends requests to the caller's queue rather than running them. Most branches end
 * in CheckTeamForDefaultLoseCondition, which reads the map's lose and win condition metadata to
 * decide whether a DefaultLoseConditionCommand is queued and which flag it carries.
 */
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Server.Adventure
{
    public class LoseConditionEvaluator : ILoseConditionEvaluator
    {
        private ICommonAdventureFacade _adventureFacade;

        public LoseConditionEvaluator(
            ICommonAdventureFacade adventureFacade
        )
        {
            _adventureFacade = adventureFacade;
        }

        /// <summary>
        /// Requests are appended in the order they are decided, and the queue is first-in
        /// first-out. Response types not listed here queue nothing.
        /// </summary>
        public void Evaluate(Queue<ICommandRequest> requestQueue, ICommandResponse r)
        {
            switch (r)
            {
                case FinalizeBattleCommand.Response battleCommanderResponse:
                    // Both sides of the finished battle are checked, attacker before defender.
                    CheckTeamForDefaultLoseCondition(requestQueue, battleCommanderResponse.AttackerTeamId);
                    CheckTeamForDefaultLoseCondition(requestQueue, battleCommanderResponse.DefenderTeamId);
                    break;
                case ChangeCommanderInternalStateCommand.Response commanderResponse:
                    // The team is read from the commander's current state through the facade; the
                    // lookup result is used without a null check.
                    int teamId = _adventureFacade.Commanders.Get(commanderResponse.CommanderId).TeamId;
                    // This is queued before the default check for the same team, so it is dequeued
                    // first.
                    requestQueue.Enqueue(new CommanderCantDieLoseConditionCommand.Request(teamId));
                    CheckTeamForDefaultLoseCondition(requestQueue, teamId);
                    break;
                // a town or settlement may have changed hands, if so, enqueue the commands to handle it
                case Common.Entities.Adventure.ClaimMapEntityCommand.Response claimResponse:
                    // A missing entity passes this test just as a town or settlement does; claims
                    // of any other category queue nothing.
                    IMapEntity claimedEntity = _adventureFacade.MapEntities.Get(claimResponse.MapEntityId);
                    if (claimedEntity == null
                        || claimedEntity.Category == MapEntityCategory.Town
                        || claimedEntity.Category == MapEntityCategory.Settlement)
                    {
                        // Taking a town by a neutral team, or an unclaim (no taker, team -1), queues
                        // nothing, so neither starts the lost-ability-to-purchase round or a lose check.
                        if (claimResponse.NewTeamId != -1 && !_adventureFacade.Teams.Get(claimResponse.NewTeamId).GetIsNeutral())
                        {
                            // The previous owner is checked first because it is the team that just
                            // lost the town or settlement.
                            requestQueue.Enqueue(new SetRoundWhenLostAbilityToPurchaseCommandersCommand.Request(claimResponse.PreviousOwnerTeamId));
                            CheckTeamForDefaultLoseCondition(requestQueue, claimResponse.PreviousOwnerTeamId);
                            // An InteractorId of -1 means no commander made the claim, so only the
                            // previous owner is checked.
                            if (claimResponse.InteractorId != -1)
                            {
                                ICommanderState interactor = _adventureFacade.Commanders.Get(claimResponse.InteractorId);
                                if (interactor != null)
                                {
                                    requestQueue.Enqueue(new SetRoundWhenLostAbilityToPurchaseCommandersCommand.Request(interactor.TeamId));
                                    CheckTeamForDefaultLoseCondition(requestQueue, interactor.TeamId);
                                }
                            }
                        }
                    }
                    break;
                case DestroyMapEntityCommand.Response destroyedResponse:
                    // Destroying an entity is handled like losing a claim: the owning team's
                    // purchase-loss round is set and its lose check follows.
                    requestQueue.Enqueue(new SetRoundWhenLostAbilityToPurchaseCommandersCommand.Request(destroyedResponse.OwningTeamId));
                    CheckTeamForDefaultLoseCondition(requestQueue, destroyedResponse.OwningTeamId);
                    break;
                case Common.Entities.Adventure.CreateAdventureMapEntityCommand.Response createResponse:
                    // Only entities that carry claimable data queue a request here, and no lose
                    // check follows a creation.
                    ClaimableComponentOverridableData claimComponent = createResponse.State.GetComponentData<ClaimableComponentOverridableData>();
                    if (claimComponent != null)
                    {
                        requestQueue.Enqueue(new SetRoundWhenLostAbilityToPurchaseCommandersCommand.Request(claimComponent.ClaimedTeamId));
                    }
                    break;
                case EndAdventureTurnCommand.Response endTurnResponse:
                    // Every team of the turn that just ended is checked, with no neutral filter.
                    foreach (AdventureTurnTeamData data in endTurnResponse.OldTurn.Teams)
                    {
                        CheckTeamForDefaultLoseCondition(requestQueue, data.TeamId);
                    }
                    
                    foreach (AdventureTurnTeamData data in endTurnResponse.NewTurn.Teams)
                    {
                        // In the new turn only non-neutral teams are checked; a team present in
                        // both turns is checked twice.
                        if (!_adventureFacade.Teams.Get(data.TeamId).GetIsNeutral())
                        {
                            CheckTeamForDefaultLoseCondition(requestQueue, data.TeamId);
                            // The win-before-round request for each team comes right after that
                            // team's default check.
                            requestQueue.Enqueue(new WinBeforeRoundLoseConditionCommand.Request(data.TeamId));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Queues at most one DefaultLoseConditionCommand for the team, based only on map metadata,
        /// not on the team's current assets.
        /// </summary>
        private void CheckTeamForDefaultLoseCondition(Queue<ICommandRequest> requestQueue, int teamId)
        {
            MapFormat mapFormat = _adventureFacade.Level.GetMap();
            // Only lose conditions defined for this team id are considered.
            MapFormat.AdventureMapMetadata.LoseCondition[] loseCondForTeam = mapFormat.Metadata.LoseConditionDefinitions.Where(x => x.Team == teamId).ToArray();
            
            // True only when the team has a condition of type Default.
            bool anyLossConditions = loseCondForTeam.FirstOrDefault(x => x.Type == LoseConditionType.Default) != null;
            bool allWieldersAndTownsGone = loseCondForTeam.FirstOrDefault(x => x.Type == LoseConditionType.AllWieldersAndTownsGone) != null;
            bool lastTeamStanding = mapFormat.Metadata.WinConditions.Contains(AdventureWinCondition.LastTeamStanding);

            // If the team has neither lose condition and the map is not LastTeamStanding, nothing
            // is queued.
            if (anyLossConditions || allWieldersAndTownsGone || lastTeamStanding)
            {
                // The flag is false only when a Default condition exists without
                // AllWieldersAndTownsGone. For example, Default only gives false;
                // AllWieldersAndTownsGone, alone or with Default, gives true; neither but
                // LastTeamStanding gives true.
                bool allLoseConditionsThenCheckForLastTeamStanding = (!anyLossConditions && !allWieldersAndTownsGone) || allWieldersAndTownsGone;
                requestQueue.Enqueue(new DefaultLoseConditionCommand.Request(teamId, allLoseConditionsThenCheckForLastTeamStanding));
            }
        }
    }
}
