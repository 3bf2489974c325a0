/*
 * Recreates the buildings recorded by ConvertMapEntityCommand around a converted main building.
 * The validator accepts only server-created requests sent after the game has started. The builder
 * finds the new main building at the old main building's position for the new team, then creates
 * each recorded building there with the main building as parent. It then adds a response and
 * restores a custom name if one was given. The response executor does nothing.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class RebuildConvertedBuildingsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int NewTeamId;
            /// <summary>
            /// Original owner of the converted entity, or -1 when that entity had no claimable
            /// component.
            /// </summary>
            public int PreviousOwnerId;
            public Vector2Int PreviousMainBuildingPosition;
            public AdventureMapEntities PreviousMainBuildingType;
            public string PreviousMainBuildingCustomName;
            /// <summary>
            /// ConvertMapEntityCommand fills this only with building children that were not banned
            /// for the new team.
            /// </summary>
            public List<BuildingConvertInstruction> ConvertInstructions;

            public Request(int newTeamId, int previousOwnerId, Vector2Int previousMainBuildingPosition, AdventureMapEntities previousMainBuildingType, string previousMainBuildingCustomName, List<BuildingConvertInstruction> convertInstructions)
            {
                NewTeamId = newTeamId;
                PreviousOwnerId = previousOwnerId;
                PreviousMainBuildingPosition = previousMainBuildingPosition;
                PreviousMainBuildingType = previousMainBuildingType;
                PreviousMainBuildingCustomName = previousMainBuildingCustomName;
                ConvertInstructions = convertInstructions;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _facade = null;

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
            [Inject]
            private ICommonAdventureFacade _adventureFacade = null;

            protected override void Build(Request request, int clientID)
            {
                // Looked up by new team id and position, so the new main building's create request
                // has to come before this one; ConvertMapEntityCommand adds it earlier.
                var mainBuilding = _adventureFacade.MapEntities.GetAt(request.NewTeamId, request.PreviousMainBuildingPosition);

                // An empty list creates no buildings, but the response and rename below still
                // follow.
                foreach (var instruction in request.ConvertInstructions)
                {
                    var existingBuilding = _adventureFacade.MapEntities.GetAt(request.NewTeamId, instruction.Position);
                    // Anything this team already has at the position is disabled before the new
                    // building is created there.
                    if (existingBuilding != null)
                    {
                        Add(new DisableMapEntityCommand.Request(existingBuilding.Id));
                    }
                    
                    // Each building is parented to the main building and keeps its recorded level,
                    // which is -1 when it had no level component, along with its blocking and
                    // interaction points.
                    Add(new CreateAdventureMapEntityCommand.Request(
                        (ushort)instruction.BuildingToBuild,
                        instruction.Position, mainBuilding.Id, request.NewTeamId, -1, instruction.CurrentLevel, null)
                    {
                        LocalBlockingPoints = instruction.LocalBlockingPoints,
                        LocalInteractionPoints = instruction.LocalInteractionPoints,
                    });    
                }

                // The response carries the new main building's id together with the old main
                // building type.
                Add(new Response(request.NewTeamId, request.PreviousOwnerId, mainBuilding.Id, request.PreviousMainBuildingType), ResponseProcessType.SYNCHRONOUSLY);

                // A null or empty name skips the rename, so the building keeps the name it was
                // created with.
                if (!string.IsNullOrEmpty(request.PreviousMainBuildingCustomName))
                {
                    Add(new NameComponentRenameCommand.Request()
                    {
                        MapEntityId = mainBuilding.Id,
                        Name = request.PreviousMainBuildingCustomName,
                    });
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int NewTeamId;
            public int PreviousOwnerId;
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
