/*
 * Records the outcome of razing a main building. Validation accepts only server-created requests,
 * and only once the game has started. The builder looks up the map entity now standing at the old
 * main building position, as seen by the new team. It sends that entity's id, both team ids and
 * the old building type in a response that is always processed. When the old building had a custom
 * name, it also adds a rename request so the entity at that spot takes over the name.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;


namespace SongsOfConquest.Common.Adventure
{
    public class RazeCompletedCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int NewTeamId;
            public int PreviousOwnerId;
            public Vector2Int PreviousMainBuildingPosition;
            public AdventureMapEntities PreviousMainBuildingType;
            /// <summary>
            /// A null or empty value means no rename request is built.
            /// </summary>
            public string PreviousMainBuildingCustomName;

            public Request(int newTeamId, int previousOwnerId, Vector2Int previousMainBuildingPosition, AdventureMapEntities previousMainBuildingType, string previousMainBuildingCustomName)
            {
                NewTeamId = newTeamId;
                PreviousOwnerId = previousOwnerId;
                PreviousMainBuildingPosition = previousMainBuildingPosition;
                PreviousMainBuildingType = previousMainBuildingType;
                PreviousMainBuildingCustomName = previousMainBuildingCustomName;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest || !_facade.IsGameStarted)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;
            
            protected override void Build(Request request, int clientID)
            {
                // GetAt is given the new team id and the old building position. An entity must
                // exist there, because Id is read without a null check.
                int entityId = _adventureFacade.MapEntities.GetAt(request.NewTeamId, request.PreviousMainBuildingPosition).Id;
                
                Add(new Response(request.NewTeamId, request.PreviousOwnerId, _adventureFacade.MapEntities.GetAt(request.NewTeamId, request.PreviousMainBuildingPosition).Id, request.PreviousMainBuildingType), ResponseProcessType.Always);
                
                // The old building's custom name is applied to the entity found at the same spot,
                // using the id looked up above.
                if (!string.IsNullOrEmpty(request.PreviousMainBuildingCustomName))
                {
                    Add(new NameComponentRenameCommand.Request()
                    {
                        MapEntityId = entityId,
                        Name = request.PreviousMainBuildingCustomName
                    });
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int NewTeamId;
            public int PreviousOwnerId;
            /// <summary>
            /// Id of the entity found at PreviousMainBuildingPosition for the new team when the
            /// response was built.
            /// </summary>
            public int EntityId;
            public AdventureMapEntities PreviousMainBuildingType;

            public Response(int newTeamId, int previousOwnerId, int entityId, AdventureMapEntities previousMainBuildingType)
            {
                NewTeamId = newTeamId;
                PreviousOwnerId = previousOwnerId;
                EntityId = entityId;
                PreviousMainBuildingType = previousMainBuildingType;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
