/*
 * Adds a new troop to a running battle. The validator accepts only server-created requests whose
 * position is walkable for the team and free of that team's troops. The response builder creates
 * the troop state for the team's commander through the server facade and sends it in a Response.
 * Each ResponseExecutor adds that state to its battle facade's troop list. The builder then queues
 * a rebuild of the battle queue that includes the new troop's id and the round values from the
 * request.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle
{
    public class CreateBattleTroopCommand : ICommandContainer
    {
        /// <summary>
        /// Creates a new battle troop from a TroopReference
        /// </summary>
        public class Request : ICommandRequest
        {
            public int TeamId;
            public TroopReference TroopToCreate;
            public Vector2Int Position;
            public int CurrentRound;
            public int LastEndTurnRound;

            public Request(int teamId, TroopReference troopToCreate, Vector2Int position, int currentRound, int lastEndTurnRound)
            {
                TeamId = teamId;
                TroopToCreate = troopToCreate;
                Position = position;
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade; 

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.Level.IsWalkable(request.TeamId, request.Position) && _battleFacade.Troops.GetAtPoint(request.TeamId, request.Position) == null);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            /// <summary>
            /// Injected as the server facade because that facade provides Troops.Create; the
            /// validator and executor need only the common facade.
            /// </summary>
            [Inject]
            IServerBattleFacade _battleFacade;
            
            protected override void BuildResponse(Request request, int clientID)
            {
                // First requires a commander with this team id and throws
                // InvalidOperationException if none exists.
                ICommanderState commanderState = _battleFacade.Commanders.All.First(x => x.TeamId == request.TeamId);

                var battleTroopState = _battleFacade.Troops.Create(request.TroopToCreate, commanderState, request.Position);

                // The created state travels in the response, and the executor adds it as is to the
                // troop list.
                AddBattleResponse(new Response(battleTroopState), true, true);

                // The round values are passed through unchanged from the request.
                Add(new RecreateBattleQueueCommand.Request(new List<int> { battleTroopState.Id }, request.CurrentRound, request.LastEndTurnRound));
            }
        }

        /// <summary>
        /// Response for CreateBattleTroopCommand
        /// </summary>
        public class Response : ICommandResponse
        {
            public BattleTroopState Troop;

            public Response(BattleTroopState troop)
            {
                Troop = troop;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _battleFacade.Troops.Add(response.Troop);
            }
        }
    }
}
