/*
 * Changes the sizes of one or more troops by signed amounts in one server-only command. TroopIds
 * and AmountsToIncrease are parallel arrays, where entry i adjusts troop i. The validator checks
 * only the positive amounts against each troop's max size. The builder forwards both arrays
 * unchanged in a Response, and the executor adds each amount to the troop's Stats.Size, clamping
 * at zero.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class IncreaseTroopSizeCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int[] TroopIds;
            public int[] AmountsToIncrease;
            
            public Request(int[] troopIds, int[] amountsToIncrease)
            {
                TroopIds = troopIds;
                AmountsToIncrease = amountsToIncrease;
            }

            /// <summary>
            /// Single-troop form that wraps both values in one-element arrays.
            /// </summary>
            public Request(int troopId, int amount)
            {
                TroopIds = new []{troopId};
                AmountsToIncrease = new []{amount};
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                bool allowed = true;
                // Stops at the first troop that may not grow; an empty TroopIds array passes this
                // loop, leaving the outcome to isServerCreatedRequest alone.
                for (int i = 0; i < request.TroopIds.Length; i++)
                {
                    if (!IsAllowedToIncrease(request.TroopIds[i], request.AmountsToIncrease[i]))
                    {
                        allowed = false;
                        break;
                    }
                }

                // Client-created requests always fail, whatever the amounts.
                return new ValidationResult(info.isServerCreatedRequest && allowed);
            }

            private bool IsAllowedToIncrease(int troopId, int amount)
            {
                // Decreasing is always allowed
                if (amount <= 0)
                {
                    return true;
                }
                
                var troopState = _adventureFacade.Troops.Get(troopId);
                var teamState = _adventureFacade.Teams.Get(troopState.TeamId);
                // Neutral teams may go 50% beyond the normal cap: with a max size of 20, a neutral
                // troop whose Reference.Size is 25 may grow by 5 to reach 30, while a non-neutral
                // one may not grow at all.
                float multiplier = teamState.GetIsNeutral() ? 1.5f : 1;
                // The limit is checked against Reference.Size and against the max size for the
                // troop's current parent type and id.
                return troopState.Reference.Size + amount <= _adventureFacade.GetMaxTroopSize(troopState.Reference, troopState.ParentType, troopState.ParentId) * multiplier;
            }

        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TroopIds, request.AmountsToIncrease), ResponseProcessType.EXECUTE);
            }
        }

        public class Response : ICommandResponse
        {
            public int[] TroopIds;
            public int[] Amounts;

            public Response(int[] troopIds, int[] amounts)
            {
                TroopIds = troopIds;
                Amounts = amounts;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Entries are applied in order with no length check here, so Amounts must have at
                // least as many entries as TroopIds.
                for (int i = 0; i < response.TroopIds.Length; i++)
                {
                    int troopId = response.TroopIds[i];
                    int amount = response.Amounts[i];
                    var stats = _adventureFacade.Troops.Get(troopId).Stats;
                    // Negative amounts shrink a troop but never below zero: a size of 3 with an
                    // amount of -5 gives 0.
                    stats.Size = Mathf.Max(0, stats.Size + amount);
                }
            }
        }
    }
}
