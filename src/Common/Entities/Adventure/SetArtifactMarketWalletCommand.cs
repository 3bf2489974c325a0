/*
 * Sets the power-levels wallet of an artifact market entity. The validator requires the entity to
 * exist, to have an artifact market component, and the request to be server-created. The builder
 * copies both fields into a client-only response, and the executor assigns the new value directly.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json;
using UnityEngine;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Adventure;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class SetArtifactMarketWalletCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  int MapEntityId;
            public  int NewWalletValue;
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                // The checks run in order, and the first failure returns Fail with no reason code.
                IMapEntity entity = _adventureFacade.MapEntities.Get (request.MapEntityId);
                
                if (entity == null)
                    return Fail ();
                
                if (entity.HasComponent<IArtifactMarketComponent>() == false)
                    return Fail ();

                if (info.isServerCreatedRequest == false)
                {
                    return Fail ();
                }
                
                return Succeed ();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build (Request request, int clientID)
            {
                // The wallet value is forwarded unchanged; any int, including a negative one, goes
                // through.
                Add(new Response()
                {
                    MapEntityId = request.MapEntityId,
                    NewWalletValue = request.NewWalletValue
                }, ResponseProcessType.ClientsOnly);
            }
        }

        public class Response:ICommandResponse
        {
            public  int MapEntityId;
            public  int NewWalletValue;
        }
        
        public class ResponseExecutor:AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override void Execute (Response response, ExecutorInfo info)
            {
                IMapEntity mapEntity = _adventureFacade.MapEntities.Get (response.MapEntityId);

                // The value replaces the wallet rather than being added to it.
                mapEntity.GetComponent<IArtifactMarketComponent>().PowerLevelsWallet = response.NewWalletValue;
            }
        }
    }
}
