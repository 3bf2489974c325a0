/*
 * Removes troops from a map entity's recruitment pool through the command pipeline. The request
 * carries troop references and the entity id. The validator checks that the entity exists, that it
 * has a pool component and that each requested amount is available. The builder passes the entries
 * through unchanged, and the executor subtracts each one from the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Economy
{
    public class RemoveFromRecruitmentPoolCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            /// <summary>
            /// ToArray copies the list into a new array, so later edits to the caller's list do not
            /// change the request.
            /// </summary>
            public Request(List<TroopReference> entries, int mapEntityId)
            {
                Entries      = entries.ToArray();
                MapEntityId = mapEntityId;
            }

            public TroopReference[] Entries;
            public int MapEntityId;
        }

        public class RequestValidator : AbstractCommandRequestValidator<RemoveFromRecruitmentPoolCommand.Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate(RemoveFromRecruitmentPoolCommand.Request request, int clientID, ValidationInfo info)
            {
                // Fails when the entity id is unknown or the entity has no recruitment pool
                // component.
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);

                if (mapEntity == null)
                {
                    return Fail();
                }
                
                if (!mapEntity.TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPoolComponent))
                {
                    return Fail();
                }
                
                // Fails if any entry asks for more than is available for its faction, unit and
                // upgrade. For example, a size of 5 against 3 available rejects the whole request,
                // even if the other entries fit.
                if (request.Entries.Any(troopReference => recruitmentPoolComponent.GetAvailableTroops(troopReference.FactionIndex, troopReference.UnitIndex, troopReference.UpgradeType) < troopReference.Size))
                {
                    return Fail();
                }

                // Past the checks above, the request succeeds only if it was created by the server
                // and is being validated on the server.
                return new ValidationResult(info.isServerCreatedRequest && info.isValidatingOnServer);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<RemoveFromRecruitmentPoolCommand.Request>
        {
            protected override void Build(RemoveFromRecruitmentPoolCommand.Request request, int clientID)
            {
                Add(new RemoveFromRecruitmentPoolCommand.Response(request.Entries, request.MapEntityId));
            }
        }

        public class Response : ICommandResponse
        {
            public Response(TroopReference[] entries, int mapEntityId)
            {
                Entries    = entries;
                MapEntityId = mapEntityId;
            }

            public TroopReference[] Entries;
            public int MapEntityId;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<RemoveFromRecruitmentPoolCommand.Response>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;
            protected override void Execute(RemoveFromRecruitmentPoolCommand.Response response, ExecutorInfo info)
            {
                // Looks up the entity and its pool again without null checks, so both must still
                // exist when the response runs.
                var pools = _adventureFacade.MapEntities.Get(response.MapEntityId).GetComponent<IRecruitmentPoolComponent>();

                // Perform transactions
                foreach (var entry in response.Entries)
                {
                    // Each entry subtracts its size from the pool for its faction, unit and
                    // upgrade, in list order.
                    pools.RemoveAvailableTroops(entry.FactionIndex, entry.UnitIndex, entry.UpgradeType, entry.Size);
                }

            }
        }
    }
}
