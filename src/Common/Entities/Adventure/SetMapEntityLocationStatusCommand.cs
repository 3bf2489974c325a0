/*
 * Switches a location entity between blocking all and blocking none, and keeps the adventure map
 * entity caches in step. The validator returns separate reason codes for a missing location
 * component and an unchanged status. After those, it requires the request to be server-created and
 * validated on the server. The executor sets the status, then adds the entity to every map entity
 * cache or removes it from them.
 */
using System;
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
using SongsOfConquest.Server.Map;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class SetMapEntityLocationStatusCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  int MapEntityId;
            public  LocationComponentStatus Status;
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// These reason codes, 10 and 20, are passed to Fail so the two failures can be told
            /// apart.
            /// </summary>
            public const byte MissingLocationComponent = 10;
            public const byte AlreadyHasThatStatus = 20;
            
            [Inject] 
            private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                // The result of Get is used without a null check, so the id must name an existing
                // entity.
                IMapEntity entity = _adventureFacade.MapEntities.Get (request.MapEntityId);

                if (entity.TryGetComponent (out ILocationComponent locationComponent) == false)
                    return Fail (MissingLocationComponent);

                // A request that would not change the status fails, so the executor runs only on a
                // real transition between the two states.
                if (locationComponent.GetStatus() == request.Status)
                    return Fail (AlreadyHasThatStatus);
                
                // Both flags must be true: the request was created by the server and is being
                // validated there.
                return new ValidationResult (info.isServerCreatedRequest && info.isValidatingOnServer);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build (Request request, int clientID)
            {
                Add(new Response()
                {
                    MapEntityId = request.MapEntityId,
                    Status = request.Status
                }, ResponseProcessType.ClientsOnly);
            }
        }

        public class Response:ICommandResponse
        {
            public  int MapEntityId;
            public  LocationComponentStatus Status;
        }
        
        public class ResponseExecutor:AbstractCommandResponseExecutor<Response>
        {
            [Inject] 
            private ICommonAdventureFacade _adventureFacade;
            
            /// <summary>
            /// The cache manager is bound under the Adventure context id.
            /// </summary>
            [Inject (Id = ContextIdentifier.Adventure)]
            private ICacheManager _cacheManager;

            protected override void Execute (Response response, ExecutorInfo info)
            {
                IMapEntity locationEntity = _adventureFacade.MapEntities.Get (response.MapEntityId);
                ILocationComponent locationComponent = locationEntity.GetComponent<ILocationComponent> ();
                // The status is set before the caches are touched, so on the default branch it has
                // already changed when the exception is thrown.
                locationComponent.SetStatus (response.Status);
                switch (response.Status)
                {
                    case LocationComponentStatus.BlocksAll:
                        // With BlocksAll, the whole entity is added to every cache. With
                        // BlocksNone, it is removed from every cache by id.
                        foreach (IMapEntityMapCache cache in _cacheManager.AllMapEntityCaches)
                        {
                            cache.AddMapEntity (locationEntity);
                        }
                        break;
                    case LocationComponentStatus.BlocksNone:
                        foreach (IMapEntityMapCache cache in _cacheManager.AllMapEntityCaches)
                        {
                            cache.RemoveMapEntity (locationEntity.Id);
                        }
                        break;
                    default:
                        // Statuses other than the two handled ones throw.
                        throw new ArgumentOutOfRangeException ();
                }
            }
        }
    }
}
