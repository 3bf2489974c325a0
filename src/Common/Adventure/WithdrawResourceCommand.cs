/*
 * Removes an amount of one resource from a team's stock, tagged with an expense category. Only
 * server-created requests with a non-zero amount that the team can afford pass validation. The
 * builder copies the fields into the response, and the executor withdraws from the team's
 * resources. Request and response both expose the same fields as a debug string.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class WithdrawResourceCommand : ICommandContainer
    {
        /// <summary>
        /// Category of the spending. It travels through request and response and appears in the
        /// debug info and error text, but it is not passed to the withdrawal call.
        /// </summary>
        public enum ExpenseType
        {
            Army,
            Research,
            BuyBuilding,
            UpgradeBuilding,
            Trading,
            Penalty,
            Commander,
            Artifact,
            InteractionReward,
            Debug,
            Coop,
        }
        
        public class Request : IDebuggableCommandRequest
        {
            public int TeamId;
            public int Amount;
            public ResourceType ResourceType;
            public ExpenseType Expense;

            public Request(int teamId, ResourceType resourceType, int amount, ExpenseType expense)
            {
                TeamId = teamId;
                ResourceType = resourceType;
                Amount = amount;
                Expense = expense;
            }

            public string GetDebugInfo() => $"TeamId: {TeamId}. Amount: {Amount}. ResourceType: {ResourceType}. Expense: {Expense}.";
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private AdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                ITeamState team = _adventureFacade.Teams.Get(request.TeamId);

                // Zero amounts are rejected. Affordability is checked against the team's stock as
                // it stands at validation time.
                return new ValidationResult(request.Amount != 0 &&
                                            team.Resources.CanAffordResource(request.ResourceType, request.Amount) &&
                                            info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.ResourceType, request.Amount, request.Expense));
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int TeamId;
            public int Amount;
            public ResourceType ResourceType;
            public ExpenseType Expense;


            public Response(int teamId, ResourceType resourceType, int amount, ExpenseType expense)
            {
                TeamId = teamId;
                ResourceType = resourceType;
                Amount = amount;
                Expense = expense;
            }

            public string GetDebugInfo() => $"TeamId: {TeamId}. Amount: {Amount}. ResourceType: {ResourceType}. Expense: {Expense}.";
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ILog _log;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                ITeamState team = _adventureFacade.Teams.Get(response.TeamId);
                // A withdrawal that throws is handled by side. The server rethrows as
                // InvalidOperationException, with a message naming the side, the expense category
                // and the original error. A client logs the error and continues.
                try
                {
                    team.Resources.WithdrawResource(response.ResourceType, response.Amount);
                }
                catch (Exception ex)
                {
                    var extraInfo = $"isClient:{!info.isServer} type:{response.Expense} msg:{ex.Message}";
                    
                    //Some edge cases exper anomalities between server and client, we should not kill clients.
                    if(info.isServer)
                        throw new InvalidOperationException(extraInfo);
                    else
                    {
                        extraInfo += $". Setting the resource value of {response.ResourceType} to 0";
                        _log.Error(extraInfo);
                        
                        // On a client, the team's whole current amount of that resource is
                        // withdrawn, leaving it at zero. For example, with 30 held, this second
                        // call withdraws 30.
                        team.Resources.WithdrawResource(response.ResourceType, team.Resources.GetResource(response.ResourceType).Amount);
                    }
                }
            }
        }
    }
}
