/*
 * Resolves a battle between two commanders at once, without playing it out, and only on the
 * server. The builder loads both commanders and their troops from the adventure state and asks the
 * resolver for an outcome. It hands the winner, the loser and the troop results to the battle
 * finalizer, then gathers claim actions for the loser's stored building. It sends one response to
 * server and clients, and the response executor does nothing with it.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Zenject;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Battle
{
    public class InstantBattleCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackingCommanderId;
            public int DefendingCommanderId;
            public PostBattleAction[] PostBattleActions;
            /// <summary>
            /// A default of none selects the resolver overload that works from commanders unless
            /// both threat levels are given.
            /// </summary>
            public ThreatLevelPayload AttackerPerceivedThreatLevel = ThreatLevelPayload.none;
            public ThreatLevelPayload DefenderPerceivedThreatLevel = ThreatLevelPayload.none;

            /// <summary>
            /// This overload leaves both perceived threat levels at none, so the battle is resolved
            /// from the commanders and their troops.
            /// </summary>
            public Request(int attackingCommanderId, int defendingCommanderId, PostBattleAction[] postBattleActions): this(attackingCommanderId, defendingCommanderId, postBattleActions, ThreatLevelPayload.none, ThreatLevelPayload.none)
            {
                
            }

            public Request(int attackingCommanderId, int defendingCommanderId, PostBattleAction[] postBattleActions, ThreatLevelPayload attackerPerceivedThreatLevel, ThreatLevelPayload defenderPerceivedThreatLevel)
            {
                AttackingCommanderId = attackingCommanderId;
                DefendingCommanderId = defendingCommanderId;
                PostBattleActions = postBattleActions;
                AttackerPerceivedThreatLevel = attackerPerceivedThreatLevel; 
                DefenderPerceivedThreatLevel = defenderPerceivedThreatLevel;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A request passes only when the server created it and the server is validating
                // it, so any request sent by a client is rejected.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;
            [Inject] private IInstantBattleResolver _instantBattleResolver;
            [Inject] private IBattleFinalizer _battleFinalizer;


            protected override void BuildResponse(Request request, int clientID)
            {
                // Both sides are read from adventure state by commander id, and their troops are
                // looked up by the same ids.
                ICommanderState attackerCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
                IEnumerable<ITroopState> attackerTroops = _adventureFacade.Troops.GetForCommander(request.AttackingCommanderId);

                ICommanderState defenderCommander = _adventureFacade.Commanders.Get(request.DefendingCommanderId);
                IEnumerable<ITroopState> defenderTroops = _adventureFacade.Troops.GetForCommander(request.DefendingCommanderId);

                InstantBattleResult result;

                // If either threat level is none, the commander-based resolver runs. Only when
                // both are set does the threat-based overload run. For example, an attacker threat
                // that is set with a defender threat of none still takes the first branch.
                if (request.AttackerPerceivedThreatLevel.Equals(ThreatLevelPayload.none) || request.DefenderPerceivedThreatLevel.Equals(ThreatLevelPayload.none))
                {
                    result = _instantBattleResolver.Resolve(attackerCommander, attackerTroops, defenderCommander, defenderTroops);
                }
                else
                {               
                    // Teams are looked up only on this path, through each commander's TeamId, to
                    // supply each side's AiDifficulty.
                    ITeamState attackingTeam = _adventureFacade.Teams.Get(attackerCommander.TeamId);
                    ITeamState defendingTeam = _adventureFacade.Teams.Get(defenderCommander.TeamId);

                    result = _instantBattleResolver.Resolve(request.AttackerPerceivedThreatLevel, attackerTroops, attackingTeam.AiDifficulty, request.DefenderPerceivedThreatLevel, defenderTroops, defendingTeam.AiDifficulty);
                }

                // The defender wins whenever wasAttackerVictorious is false, because the result
                // carries no draw case.
                ICommanderState winningCommander = result.wasAttackerVictorious ? attackerCommander : defenderCommander;
                ICommanderState losingCommander = result.wasAttackerVictorious ? defenderCommander : attackerCommander;

                // Passes this builder together with the attacker, the winner, the loser, the
                // per-troop results and the requested post-battle actions.
                _battleFinalizer.FinalizeBattle(this, attackerCommander, winningCommander, losingCommander, result.troopResults, request.PostBattleActions);

                // Claim actions target the building stored on the losing commander and are made
                // for the winning commander.
                var actions = FinalizeBattleUtility.GetPostBattleActions(_adventureFacade, losingCommander.StoredBuildingId, winningCommander, out bool mapEntityWasReclaimed, false);

                // SERVER_AND_CLIENT marks the response for processing on both sides, and
                // mapEntityId repeats the loser's StoredBuildingId.
                Add(new Response
                {
                    winningCommanderId = winningCommander.Id, 
                    winningTeamId = winningCommander.TeamId,
                    losingTeamId = losingCommander.TeamId,
                    mapEntityId = losingCommander.StoredBuildingId,
                    claimActions = actions.ToArray(),
                }, Fennelia.Networking.Commands.ResponseProcessType.SERVER_AND_CLIENT);
            }
        }

        /// <summary>
        /// Outcome data: the winner's id, both team ids, the loser's stored building as
        /// mapEntityId, and the claim actions.
        /// </summary>
        public class Response : ICommandResponse 
        {
            public int winningCommanderId;
            public int winningTeamId;
            public int losingTeamId;
            public int mapEntityId;
            public ClaimMapEntityAction[] claimActions;
        }

        public class ResponseExecutor : ICommandResponseExecutor
        {
            /// <summary>
            /// Left empty, so executing the response changes no state here.
            /// </summary>
            public void Execute(ICommandResponse response, ExecutorInfo info)
            {
            }
        }
    }
}
