/*
 * Adds troops to a map entity's recruitment pool through the command cycle of request, validation,
 * response and execution. The request holds an array of troop references and the id of the target
 * entity. The validator rejects the request if the entity is missing, if it has no recruitment
 * pool component, or if that pool is a rally-point pool. Otherwise it passes only when the request
 * was created by the server and is being validated there. The response builder broadcasts the same
 * entries, and each receiving executor adds them to the entity's pool in order.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Economy
{
    public class AddRecruitmentPoolCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public TroopReference[] Entries;
            public int MapEntityId;

            public Request(List<TroopReference> entries, int mapEntityId)
            {
                // ToArray copies the list, so later changes to the caller's list do not reach the
                // request.
                Entries = entries.ToArray();
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var entity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (entity == null)
                {
                    return Fail();
                }

                if (!entity.TryGetComponent(out IRecruitmentPoolComponent component))
                {
                    return Fail();
                }

                // Rally-point pools also implement the general pool interface, so they must be
                // excluded explicitly here.
                if (component is IRallyPointRecruitmentPoolComponent)
                {
                    return Fail();
                }

                // A request created by a client fails here even when the entity and its pool are
                // valid.
                bool passed = info.isServerCreatedRequest && info.isValidatingOnServer;
                return new ValidationResult(passed);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.Entries, request.MapEntityId), ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            public TroopReference[] Entries;
            public int MapEntityId;

            public Response(TroopReference[] entries, int mapEntityId)
            {
                Entries = entries;
                MapEntityId = mapEntityId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // There are no null checks, because the entity and its pool component were
                // confirmed during validation.
                var recPool = _adventureFacade.MapEntities.Get(response.MapEntityId).GetComponent<IRecruitmentPoolComponent>();
                for (int i = 0; i < response.Entries.Length; i++)
                {
                    TroopReference entry = response.Entries[i];
                    // Each entry is added separately, so two entries for the same unit both add
                    // their sizes to the pool.
                    recPool.AddAvailableTroops(entry.FactionIndex, entry.UnitIndex, entry.UpgradeType, entry.Size);
                }
            }
        }
    }
}
