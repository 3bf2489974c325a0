/*
 * Server-only AI command that edits a team's priority budget. Requests are built through the
 * factory methods and checked to be server-created and aimed at an AI-controlled team. They are
 * echoed unchanged into a response for all clients with history. The executor then adds an entry,
 * removes one by id or removes every entry of a category, depending on the alter type.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiAlterPriorityBudgetCommand : ICommandContainer
    {
        /// <summary>
        /// Selects which budget operation the executor performs and which request fields it reads.
        /// </summary>
        public enum AlterType
        {
            Add,
            Remove,
            RemoveAll
        }

        public class Request : ICommandRequest
        {
            public int TeamId;
            public AlterType AlterType;
            public Cost Cost;
            public uint Priority;
            public uint BudgetEntryId;
            public BudgetCategory Category;

            /// <summary>
            /// Protected so callers go through the factories, which fill in only the fields each
            /// alter type uses.
            /// </summary>
            protected Request(int teamId, AlterType alterType, Cost cost, uint priority, uint budgetEntryId, BudgetCategory category)
            {
                TeamId = teamId;
                AlterType = alterType;
                Cost = cost;
                Priority = priority;
                BudgetEntryId = budgetEntryId;
                Category = category;
            }

            public static Request ForAdding(int teamId,
                Cost cost,
                uint priority,
                uint budgetEntryId,
                BudgetCategory category = BudgetCategory.None)
            {
                return new Request(teamId, AlterType.Add, cost, priority, budgetEntryId, category);
            }

            /// <summary>
            /// Removal needs only the entry id; cost is null and priority zero because the executor
            /// does not read them for Remove.
            /// </summary>
            public static Request ForRemoving(int teamId, uint budgetEntryId)
            {
                return new Request(teamId, AlterType.Remove, null, 0, budgetEntryId, BudgetCategory.None);
            }

            /// <summary>
            /// Removes by category, so the entry id is zero; it is returned as ICommandRequest
            /// rather than Request, unlike the other factories.
            /// </summary>
            public static ICommandRequest ForRemovingAll(int teamId, BudgetCategory category)
            {
                return new Request(teamId, AlterType.RemoveAll, null, 0, 0, category);
            }
        }

        /// <summary>
        /// Failure code for a request whose team is not an AI player.
        /// </summary>
        public const byte TeamNotAiControlled = 1;
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    // Client-sent requests fail without a failure code before the team lookup
                    // runs.
                    return Fail();
                }

                //only allow to change AI settings, if the team is a AI team. 
                if (!_adventureFacade.Teams.Get(request.TeamId).IsAiPlayer())
                {
                    return Fail(TeamNotAiControlled);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Copies every request field, including ones the alter type does not use, so the
                // executor can switch on the same data.
                Add(new Response(request.TeamId, request.AlterType, request.Cost, request.Priority, request.BudgetEntryId, request.Category),
                    ResponseProcessType.AllClientsAddToHistory, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public AlterType AlterType;
            public Cost Cost;
            public uint Priority;
            public uint BudgetEntryId;
            public BudgetCategory Category;

            public Response(int teamId, AlterType alterType, Cost cost, uint priority, uint budgetEntryId, BudgetCategory category)
            {
                TeamId = teamId;
                AlterType = alterType;
                Cost = cost;
                Priority = priority;
                BudgetEntryId = budgetEntryId;
                Category = category;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                ITeamState teamState = _adventureFacade.Teams.Get(response.TeamId);
                // Each case reads only its own fields: Add uses cost, priority, entry id and
                // category, Remove the entry id, and RemoveAll the category.
                switch (response.AlterType)
                {
                    case AlterType.Add:
                        teamState.Ai.Budget.Add(response.Cost, response.Priority, response.BudgetEntryId, response.Category);
                        break;
                    case AlterType.Remove:
                        teamState.Ai.Budget.Remove(response.BudgetEntryId);
                        break;
                    case AlterType.RemoveAll:
                        teamState.Ai.Budget.RemoveAll(response.Category);
                        break;
                    default:
                        // Reached only for a value outside the three defined alter types.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
