/*
 * Converts a map entity and its child entities to a new team. The request validator accepts only
 * server-created requests sent after the game has started. The response builder destroys ship and
 * sinkhole children and destroys every building child, recording a rebuild instruction for each
 * converted building that is not banned for the team. It then destroys the main entity and
 * recreates it as the target faction's equivalent. Last, it adds a
 * RebuildConvertedBuildingsCommand request carrying the instructions, and the response executor
 * marks the entity as claimed when it still exists.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class ConvertMapEntityCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;
            public int NewTeamId;

            public Request(int mapEntityId, int newTeamId)
            {
                MapEntityId = mapEntityId;
                NewTeamId = newTeamId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _facade = null;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Both conditions must hold: a client-created request or one sent before the game
                // starts fails, whatever its ids.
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
            [Inject]
            private IConvertTownTable _convertTownTable = null;

            protected override void Build(Request request, int clientID)
            {
                // The target team supplies both the faction index used for every conversion below
                // and the team id the new main entity is created for.
                ITeamState targetTeam = _adventureFacade.Teams.Get(request.NewTeamId);
                IMapEntity entity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                // Children are read before the main entity's destroy request is added further
                // down.
                IEnumerable<IMapEntity> children = _adventureFacade.MapEntities.GetChildEntities(entity.Id);

                List<BuildingConvertInstruction> buildingConvertInstructions = new List<BuildingConvertInstruction>();

                foreach (IMapEntity child in children)
                {
                    // Only ships, sinkholes and buildings are handled; children of any other
                    // category get no request here.
                    switch (child.Category)
                    {
                        case MapEntityCategory.Ship:
                        case MapEntityCategory.Sinkhole:
                            Add(new DestroyMapEntityCommand.Request(child.Id, DestroyReason.None));
                            break;
                        case MapEntityCategory.Building:
                            // Either component may be missing; the null-conditional reads below
                            // then fall back to defaults instead of throwing.
                            ILocationComponent locationComponent = child.GetComponent<ILocationComponent>();
                            ILevelComponent levelComponent = child.GetComponent<ILevelComponent>();
                            // Maps the child's blueprint to the entry with the same
                            // ConvertTownBuildingType in the target team's faction, so a small
                            // gold generator of one faction becomes the target faction's small
                            // gold generator.
                            AdventureMapEntities mapEntity = _convertTownTable.Convert((AdventureMapEntities)child.BlueprintId, targetTeam.FactionIndex);
                            // A missing level component counts as level 0 for the ban check, while
                            // the instruction below stores -1 for the same case. A banned building
                            // gets no instruction, so it is not rebuilt.
                            if (!_adventureFacade.Teams.IsBanned(request.NewTeamId, mapEntity, levelComponent?.Level ?? 0))
                            {
                                buildingConvertInstructions.Add(new BuildingConvertInstruction()
                                {
                                    Position = child.Position,
                                    LocalBlockingPoints = locationComponent?.LocalBlockingPoints,
                                    LocalInteractionPoints = child.GetComponent<IInteractableComponent>()?.LocalInteractionPoints,
                                    CurrentLevel = levelComponent?.Level ?? -1,
                                    BuildingToBuild = mapEntity,
                                });
                            }

                            // Every building child is destroyed, banned or not; only the allowed
                            // ones come back through the recorded instructions.
                            Add(new DestroyMapEntityCommand.Request(child.Id, DestroyReason.None));
                            break;
                    }
                }

                // The response is added before the main entity's destroy request; its executor
                // looks the entity up again and skips it when the lookup gives null.
                Add(new Response(request.MapEntityId), ResponseProcessType.SYNCHRONOUSLY);

                Add(new DestroyMapEntityCommand.Request(entity.Id, DestroyReason.None));

                // Stamp data may be absent; each flag below then uses its default, true for every
                // override flag and false for IgnoreOccupiedTiles.
                StampComponentOverridableData stampData = entity.GetComponentOverridableData<StampComponentOverridableData>();

                // Gathers the AI and player town restriction data from the old entity so it is
                // compiled into the create request for the new one.
                SerializedOverrideableDataCollector overrideableDataCols = new SerializedOverrideableDataCollector(entity);
                overrideableDataCols.Add<AITownRestrictionsComponentOverridableData>();
                overrideableDataCols.Add<PlayerTownRestrictionsComponentOverridableData>();

                // -1 means no forced faction. A forced index of 0 or more wins over the team's
                // faction: with forced index 2 and team faction 0, the new main entity is faction
                // 2's equivalent.
                int forcedFactionIndex = -1;
                if (entity.TryGetComponent(out IAttackableComponent attackableComponent))
                {
                    forcedFactionIndex = attackableComponent.ForcedFactionIndex;
                }

                Add(new CreateAdventureMapEntityCommand.Request(
                    (ushort)_convertTownTable.Convert((AdventureMapEntities)entity.BlueprintId, forcedFactionIndex >= 0 ? forcedFactionIndex : targetTeam.FactionIndex),
                    entity.Position, -1, targetTeam.Id, -1, GetEntityLevel(entity), null)
                {
                    // Walls are kept only when the old entity has a walls component whose level is
                    // above 1.
                    StartWithWalls = entity.TryGetComponent(out IWallsComponent wallsComponent) && wallsComponent.Level > 1,
                    AllowOverridingTheme = stampData?.AllowOverridingTheme ?? true,
                    IgnoreOccupiedTiles = stampData?.IgnoreOccupiedTiles ?? false,
                    AllowOverridingType = stampData?.AllowOverridingType ?? true,
                    AllowOverridingWater = stampData?.AllowOverridingWater ?? true,
                    AllowOverridingDecoration = stampData?.AllowOverridingDecoration ?? true,
                    AllowOverridingStandAloneDecoration = stampData?.AllowOverridingStandAloneDecoration ?? true,
                    AllowOverridingEffects = stampData?.AllowOverridingEffects ?? true,
                    AllowOverridingRoad = stampData?.AllowOverridingRoad ?? true,
                    SerializedOverrideableData = overrideableDataCols.Compile(),
                    ForcedFactionIndex = forcedFactionIndex,
                });

                // Stays -1 when the entity has no claimable component; otherwise it is the
                // original owner, not the team taking the town.
                int ownerId = -1;
                if (entity.TryGetComponent(out IClaimableComponent claimableComponent))
                {
                    ownerId = claimableComponent.OriginalOwnerTeamId;
                }

                // The return value is ignored; customName is passed on as the call left it, and
                // the rebuild builder renames only when it is non-empty.
                entity.TryGetCustomNameKey(out string customName);

                // Added after the create request, so the rebuild step can find the new main
                // building at the old position for the new team; the old blueprint is passed as
                // the previous type.
                Add(new RebuildConvertedBuildingsCommand.Request(targetTeam.Id, ownerId, entity.Position, (AdventureMapEntities)entity.BlueprintId, customName, buildingConvertInstructions));
            }

            /// <summary>
            /// Gives the level component's level, or -1 when the entity has none; -1 is passed on
            /// as the new main entity's level in that case.
            /// </summary>
            private int GetEntityLevel(IMapEntity entity)
            {
                if (entity.TryGetComponent(out ILevelComponent levelComponent))
                {
                    return levelComponent.Level;
                }
                else
                {
                    return -1;
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;

            public Response(int mapEntityId)
            {
                MapEntityId = mapEntityId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade = null;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                IMapEntity mapEntity = _adventureFacade.MapEntities.Get(response.MapEntityId);
                // The entity may be gone by the time this runs; a null entity, or one without a
                // claimable component, is left untouched.
                if (mapEntity != null && mapEntity.TryGetComponent(out IClaimableComponent claimableComponent))
                {
                    claimableComponent.Status = MapEntityClaimState.Claimed;
                }
            }
        }
    }
}
