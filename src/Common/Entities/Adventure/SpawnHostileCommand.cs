/*
 * Spawns every hostile and random-hostile map entity whose identifier matches the request. Only
 * requests that are server-created and validated on the server pass. The builder does all the work
 * by calling Spawn on each matching component; it adds no response.
 */
using System.Collections.Generic;
using System.Linq;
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
    public class SpawnHostileCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  string Identifier;
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                // Both flags must hold, so clients can neither create this request nor validate it
                // themselves.
                return new ValidationResult (info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override void Build (Request request, int clientID)
            {
                // Hostile matches are collected first and random-hostile matches appended, so they
                // spawn in that order.
                List <ISpawnableComponent> spawnableComponents = GetSpawnables<IIsHostileComponent> (request.Identifier);
                spawnableComponents.AddRange(GetSpawnables<IIsRandomHostileComponent> (request.Identifier));
                foreach (ISpawnableComponent spawnableComponent in spawnableComponents)
                {
                    // If no identifier matches, the list is empty and nothing spawns.
                    spawnableComponent.Spawn ();
                }

                // T must be identifiable and spawnable. Entities are filtered on their T
                // component's identifier, and the ISpawnableComponent is then taken from the same
                // entity.
                List<ISpawnableComponent> GetSpawnables <T>(string identifier) where T : class, IMapEntityComponent, IIdentifiableMapEntityComponent, ISpawnableComponent
                {
                    return _adventureFacade.MapEntities.GetAllEntitiesWithComponent<T>()
                        .Where (x => x.GetComponent<T>().Identifier == identifier)
                        .Select (x => x.GetComponent<ISpawnableComponent>())
                        .ToList();
                }
            }
        }
    }
}
