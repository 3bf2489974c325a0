/*
 * Adds one resource amount to, or withdraws it from, one budget area of an AI team. A
 * server-created Request goes to RequestValidator, which checks the team and, for withdrawals, the
 * current balance. ResponseBuilder then copies the same five values into a Response sent as a
 * broadcast, and ResponseExecutor applies that Response to the area's budget. The validator only
 * reads the budget; the executor is the only place it changes.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiAlterBudgetCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes are bytes passed to Fail, so each rejection reason has its own value: 1
        /// for a team that is not AI controlled, 2 for a short balance.
        /// </summary>
        public const byte TeamNotAiControlled = 1;

        public const byte NotEnoughResources = 2;
        
        public enum AlterType
        {
            Add,
            Withdraw
        }
        
        public class Request : ICommandRequest
        {
            public int TeamId;
            public AiBudget.BudgetArea Area;
            public AlterType AlterType;
            public ResourceType Resource;
            public int Amount;

            public Request(int teamId, AiBudget.BudgetArea area, AlterType alterType, ResourceType resource, int amount)
            {
                TeamId = teamId;
                Area = area;
                AlterType = alterType;
                Resource = resource;
                Amount = amount;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests that the server did not create are rejected with the plain Fail(),
                // which carries neither of the codes above.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                var team = _adventureFacade.Teams.Get(request.TeamId);
                if (!team.IsAiPlayer())
                {
                    return Fail(TeamNotAiControlled);
                }

                // Only withdrawals are checked against the balance, and an Add passes whatever its
                // amount. Example: with 5 of a resource in the area, withdrawing 5 succeeds, while
                // withdrawing 6 logs an error and fails with NotEnoughResources.
                var resources = team.Ai.Budget.Get(request.Area).GetResource(request.Resource);
                if (request.AlterType == AlterType.Withdraw && resources.Amount < request.Amount)
                {
                    UnityEngine.Debug.LogError($"AI tried to exceed {request.Area} budget which is not allowed. Tried to withdraw {request.Amount} {request.Resource} but only had {resources.Amount}. Expect resource/budgeting side effects from this point on");
                    return Fail(NotEnoughResources);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Every request field is copied unchanged, so the executor applies exactly the
                // values that passed validation.
                Add(new Response(request.TeamId, request.Area, request.AlterType, request.Resource, request.Amount), ResponseProcessType.Broadcast, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public AiBudget.BudgetArea Area;
            public AlterType AlterType;
            public ResourceType Resource;
            public int Amount;

            public Response(int teamId, AiBudget.BudgetArea area, AlterType alterType, ResourceType resource, int amount)
            {
                TeamId = teamId;
                Area = area;
                AlterType = alterType;
                Resource = resource;
                Amount = amount;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The team and area are looked up again here rather than carried over from
                // validation, so the change applies to the budget as it stands when the response
                // is processed.
                var budget = _adventureFacade.Teams.Get(response.TeamId).Ai.Budget.Get(response.Area);
                switch (response.AlterType)
                {
                    case AlterType.Add:
                        budget.AddResource(response.Resource, response.Amount);
                        break;
                    case AlterType.Withdraw:
                        budget.WithdrawResource(response.Resource, response.Amount);
                        break;
                    // An AlterType other than Add or Withdraw throws rather than being skipped.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
