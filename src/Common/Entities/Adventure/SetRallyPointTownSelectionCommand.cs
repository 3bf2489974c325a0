/*
 * Sets or clears the town whose recruitment pool a rally point uses. A town id of -1 means no
 * town: the one-argument constructor sets it, the validator skips the town checks, and the
 * executor clears the selection. Otherwise the validator requires the chosen entity to exist and
 * have a town recruitment pool component, and the executor hands that component to the rally
 * point. Validation checks only the entities and their components, not who sent the request or
 * whose turn it is.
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
    public class SetRallyPointTownSelectionCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  int RallyPointId;
            public  int ChosenTownId;

            public Request(int rallyPointId)
            {
                RallyPointId = rallyPointId;
                // -1 is the value for "no town chosen" that the validator and executor test for.
                ChosenTownId = -1;
            }

            public Request (int rallyPointId, int chosenTownId)
            {
                RallyPointId = rallyPointId;
                ChosenTownId = chosenTownId;
            }
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                IMapEntity rallyPoint = _adventureFacade.MapEntities.Get (request.RallyPointId);
                
                if (rallyPoint == null)
                    return Fail ();
                
                if (rallyPoint.HasComponent<IRallyPointRecruitmentPoolComponent>() == false)
                    return Fail ();

                // Only exactly -1 skips the town checks; any other id, including other negatives,
                // must resolve to an entity with a town pool.
                if (request.ChosenTownId != -1)
                {
                    IMapEntity townEntity = _adventureFacade.MapEntities.Get (request.ChosenTownId);

                    if (townEntity == null)
                        return Fail ();
                    
                    if (townEntity.HasComponent<ITownRecruitmentPoolComponent>() == false)
                        return Fail ();
                }
                
                return Succeed ();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build (Request request, int clientID)
            {
                // The response copies both ids unchanged, -1 included.
                Add (new Response (request.RallyPointId, request.ChosenTownId), ResponseProcessType.ClientsOnly);
            }
        }

        public class Response:ICommandResponse
        {
            public  int RallyPointId;
            public  int ChosenTownId;

            public Response (int rallyPointId, int chosenTownId)
            {
                RallyPointId = rallyPointId;
                ChosenTownId = chosenTownId;
            }
        }
        
        public class ResponseExecutor:AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override void Execute (Response response, ExecutorInfo info)
            {
                IRallyPointRecruitmentPoolComponent rallyPointComponent = _adventureFacade.MapEntities.Get (response.RallyPointId).GetComponent<IRallyPointRecruitmentPoolComponent> ();

                // Clearing returns early, so no town entity is looked up for -1.
                if (response.ChosenTownId == -1)
                {
                    rallyPointComponent.ClearTownSelection ();
                    return;
                }

                // The town component, not the town id, is passed to the rally point.
                ITownRecruitmentPoolComponent townComponent = _adventureFacade.MapEntities.Get (response.ChosenTownId).GetComponent<ITownRecruitmentPoolComponent> ();
                
                rallyPointComponent.SetTownSelection (townComponent);
            }
        }
    }
}
