/*
 * Creates one adventure-map entity, plus any child entities its blueprint defines, through a
 * validate, build and execute command pipeline. The validator rejects the request if the main tile
 * or any blocking tile is occupied for the owning team, or if walkable terrain is required but
 * missing. The builder makes the entity state from the blueprint and writes the request's
 * overrides into its component data. It then queues a command to move commanders off the blocking
 * tiles, applies the serialized overrides, and emits a Response. For entities without ghost data
 * it also creates the child entities and can queue a wall level-up. The executor adds each
 * Response's state to the map entities and explores it for the level.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CreateAdventureMapEntityCommand : ICommandContainer
    {
        /// <summary>
        /// A value of -1 marks ParentEntityId, OwningTeamId and StartingLevel as unset, and the
        /// validator and builder test for that value. The arrays, the components list and
        /// SerializedOverrideableData may stay null, and each step that reads them checks first.
        /// </summary>
        public class Request : IDebuggableCommandRequest
        {
            public ushort BlueprintId;
            public Vector2Int Position;
            public int ParentEntityId;
            public int OwningTeamId;
            public int BacteriaScalingLevel;
            public int StartingLevel;
            public bool StartWithWalls;
            public Vector2Int[] LocalBlockingPoints;
            public Vector2Int[] LocalInteractionPoints;
            public List<MapEntityFormatComponent> Components;
            public bool RequireWalkableTerrain;
            public SerializedOverrideableData[] SerializedOverrideableData;
            /// <summary>
            /// The stamp flags are copied onto the entity only if it has stamp component data;
            /// otherwise they are ignored.
            /// </summary>
            public bool IgnoreOccupiedTiles = false;
            public bool AllowOverridingTheme = true;
            public bool AllowOverridingType = true;
            public bool AllowOverridingWater = true;
            public bool AllowOverridingDecoration = true;
            public bool AllowOverridingStandAloneDecoration = true;
            public bool AllowOverridingEffects = true;
            public bool AllowOverridingRoad = true;
            /// <summary>
            /// This is copied onto attackable component data only when that data exists; -1 is
            /// passed through unchanged.
            /// </summary>
            public int ForcedFactionIndex = -1;

            public Request(ushort blueprintId, Vector2Int position, int parentEntityId = -1, int owningTeamId = -1, int bacteriaScalingLevel = -1, int startingLevel = -1, List<MapEntityFormatComponent> components = null)
            {
                this.BlueprintId = blueprintId;
                this.Position = position;
                this.ParentEntityId = parentEntityId;
                this.OwningTeamId = owningTeamId;
                this.BacteriaScalingLevel = bacteriaScalingLevel;
                this.StartingLevel = startingLevel;
                this.Components = components;
            }

            public string GetDebugInfo()
            {
                // The blueprint id is cast to the entity enum so that logs show a readable name
                // instead of a number.
                return $"Blueprint: {(AdventureMapEntities) this.BlueprintId}. OwningTeamId: {this.OwningTeamId}. Position: {this.Position}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;

                
            protected override ValidationResult Validate(CreateAdventureMapEntityCommand.Request request, int clientID, ValidationInfo info)
            {
                // Occupancy is checked per team, so the same tile can pass for one team id and
                // fail for another. Blocking points are offsets and are tested at Position plus
                // each offset.
                bool hasBlockingPointOnOccupiedSpace = request.LocalBlockingPoints != null && request.LocalBlockingPoints.Any(blockingPoint => this._adventureFacade.MapEntities.ExistsAt(request.OwningTeamId, request.Position + blockingPoint));
                // The main tile is tested on its own because the blocking offsets need not include
                // (0,0).
                bool hasMainPositionOnOccupiedSpace = this._adventureFacade.MapEntities.ExistsAt(request.OwningTeamId, request.Position);

                if (hasBlockingPointOnOccupiedSpace || hasMainPositionOnOccupiedSpace)
                {
                    return Fail();
                }

                // Walkability is checked only when asked for, using the same tiles as the
                // occupancy test.
                if (request.RequireWalkableTerrain && !IsWalkableTerrain(request.OwningTeamId, this._adventureFacade, request.Position, request.LocalBlockingPoints))
                {
                    return Fail();
                }

                // A request that passes every tile check is still valid only if
                // info.isServerCreatedRequest is true.
                return new ValidationResult(info.isServerCreatedRequest);
            }

            /// <summary>
            /// A team id of -1 falls back to team 0 for the move check. For example, position (5,5)
            /// with offsets [(1,0)] tests (5,5) and then (6,5). A null array tests only (5,5), and
            /// so does an empty array, because All on an empty array returns true.
            /// </summary>
            public static bool IsWalkableTerrain(int owningTeamId, ICommonAdventureFacade adventureFacade, Vector2Int position, Vector2Int[] localBlockingPoints)
            {
                int teamToUseForCheck = owningTeamId != -1 ? owningTeamId : 0;
                if (!adventureFacade.Level.IsValidMoveDestinationStatic(teamToUseForCheck, position)) return false;
                if (localBlockingPoints != null && !localBlockingPoints.All(requestLocalBlockingPoint => adventureFacade.Level.IsValidMoveDestinationStatic(teamToUseForCheck, position + requestLocalBlockingPoint))) return false;

                return true;
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // MapEntityFormat takes byte coordinates, so each Position component is cast to
                // 0..255; for example, x = 260 becomes 4.
                var state = this._adventureFacade.MapEntities.CreateState(new MapEntityFormat((byte) request.Position.x, (byte) request.Position.y, request.BlueprintId, request.Components), request.BacteriaScalingLevel);

                if (request.LocalBlockingPoints != null)
                {
                    // When blocking points are supplied, the blueprint must carry location data,
                    // because the result is used without a null check.
                    state.GetComponentData<LocationComponentOverridableData>().LocalBlockingPoints = request.LocalBlockingPoints;
                }

                if (request.LocalInteractionPoints != null)
                {
                    var interactableOverridableData = state.GetComponentData<InteractableComponentOverridableData>();
                    if (interactableOverridableData != null)
                    {
                        interactableOverridableData.LocalInteractionPoints = request.LocalInteractionPoints;
                    }
                }

                // The ghost data is read once here. It decides both the response process type and
                // whether children and walls are created below.
                var ghostOverridableData = state.GetComponentData<IGhostComponentOverridableData>();

                if (request.ParentEntityId != -1)
                {
                    // A parent id other than -1 requires IsChild data on the blueprint, because
                    // the result is dereferenced directly.
                    state.GetComponentData<IsChildComponentOverridableData>().ParentEntityId = request.ParentEntityId;
                }

                if (state.TryGetComponentData(out StampComponentOverridableData stampComponentOverridableData))
                {          
                    stampComponentOverridableData.AllowOverridingTheme = request.AllowOverridingTheme;
                    stampComponentOverridableData.IgnoreOccupiedTiles = request.IgnoreOccupiedTiles;
                    stampComponentOverridableData.AllowOverridingType = request.AllowOverridingType;
                    stampComponentOverridableData.AllowOverridingWater = request.AllowOverridingWater;
                    stampComponentOverridableData.AllowOverridingDecoration = request.AllowOverridingDecoration;
                    stampComponentOverridableData.AllowOverridingStandAloneDecoration = request.AllowOverridingStandAloneDecoration;
                    stampComponentOverridableData.AllowOverridingEffects = request.AllowOverridingEffects;
                    stampComponentOverridableData.AllowOverridingRoad = request.AllowOverridingRoad;
                }

                if (state.TryGetComponentData(out AttackableComponentOverridableData attackableComponentOverridableData))
                {
                    attackableComponentOverridableData.ForcedFactionIndex = request.ForcedFactionIndex; 
                }



                var claimableComponent = state.GetComponentData<ClaimableComponentOverridableData>();
                if (claimableComponent != null)
                {
                    int owningTeamId = request.OwningTeamId;
                    // When the owner is unset, the original owner becomes the first neutral team,
                    // or -1 if there is none, while ClaimedTeamId stays -1. For example, with
                    // neutral team 3: ClaimedTeamId is -1 and OriginalOwnerTeamId is 3.
                    int originalOwnerTeamId = owningTeamId == -1 ? _adventureFacade.Teams.All.FirstOrDefault(x => x.GetIsNeutral())?.Id ?? -1 : owningTeamId;
                    claimableComponent.ClaimedTeamId = owningTeamId;
                    claimableComponent.OriginalOwnerTeamId = originalOwnerTeamId;
                }
                                
                var locationOverridableData = state.GetComponentData<LocationComponentOverridableData>();
                if (locationOverridableData != null)
                {
                    // This runs after the override at the blocking-points step, so supplied points
                    // are used. Offsets become world tiles relative to state.Position: (10,4) plus
                    // (0,-1) gives (10,3).
                    var blockingPoints = locationOverridableData.LocalBlockingPoints.Select(localBlockingPoint => state.Position + localBlockingPoint).ToList();
                    Add(new MoveCommandersFromPointsCommand.Request(request.OwningTeamId, blockingPoints, state.Position));
                }
                
                MapEntityComponentOverridableDataCopyUtilities.CopyOverridableData(request.SerializedOverrideableData, state); // this needs to be after all stateful components are spawned or copied stateful data will get overwritten
                // The Response is added only after the serialized overrides, so it is queued with
                // the final override data. Entities with ghost data use Both, and all others use
                // Localize.
                Add(new Response((MapEntityState) state), ghostOverridableData == null ? ResponseProcessType.Localize : ResponseProcessType.Both);
         
                
                if (ghostOverridableData == null)
                {
                    var levelComponentOverridableData = state.GetComponentData<LevelComponentOverridableData>();
                    // StartingLevel overrides the blueprint level and is also written back. For
                    // example, a component level of 1 with StartingLevel 3 uses 3 for the child
                    // formats. If there is no level component and StartingLevel is -1, then -1 is
                    // passed.
                    var level = levelComponentOverridableData != null ? levelComponentOverridableData.Level : -1; 
                    if (request.StartingLevel != -1)
                    {
                        level = request.StartingLevel;
                        if (levelComponentOverridableData != null)
                        {
                            levelComponentOverridableData.Level = request.StartingLevel;
                        }
                    }
                    
                    foreach (MapEntityFormat childFormat in this._adventureFacade.MapEntities.GetChildEntityFormats(request.BlueprintId, request.Position, level))
                    {
                        var childState = this._adventureFacade.MapEntities.CreateState(childFormat, request.BacteriaScalingLevel);
                        var isChildComponent = childState.GetComponentData<IsChildComponentOverridableData>();
                        if (isChildComponent != null)
                        {
                            // Each child is linked to the new parent's id, and its Response is
                            // queued after the parent's Response.
                            isChildComponent.ParentEntityId = state.Id;
                        }
                        Add(new Response((MapEntityState) childState), ResponseProcessType.Localize);
                    }
                    
                    if (request.StartWithWalls)
                    {
                        // The wall command is queued after every child Response and refers to the
                        // new entity by its id.
                        Add(new LevelUpMapEntityWallsCommand.Request(state.Id, true));
                    }
                }
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public MapEntityState State;

            public Response(MapEntityState state)
            {
                this.State = state;
            }

            public string GetDebugInfo()
            {
                return $"Blueprint: {(AdventureMapEntities) this.State.BlueprintId}. Id: {this.State.Id}. Position: {this.State.Position}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // This runs for every Response the builder emits, whether for a parent or a child.
                this._adventureFacade.MapEntities.AddState(response.State);
                this._adventureFacade.Level.ExploreMapEntity(response.State.Id);
            }
        }
    }
}
