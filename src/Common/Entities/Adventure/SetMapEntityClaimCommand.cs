/*
 * Runs four commands that claim map entities and manage construction on build sites. In each, a
 * RequestValidator checks the Request. A ResponseBuilder turns a valid Request into Responses and
 * queued follow-up requests, and a ResponseExecutor applies each Response to game state. Claiming
 * cancels construction at the entity's child build sites, records the new owner and claim status,
 * and drops non-aggression pacts in both directions between the old and new teams. Building starts
 * a turn countdown and withdraws the cost, UpdateConstructionProgress counts it down and spawns
 * the finished entity, and CancelConstruction sets it to -1 and returns the cost. The build site's
 * TurnsUntilConstructed and EntityBeingConstructed are shared state across these commands: each
 * command writes or reads them.
 */
using System;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Grid.CubeGrid;
using Fennelia.MapGenerator;
using Fennelia.Networking;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Changes which team holds a claimable map entity and its claim status. The status comes from
    /// the requested action: Raze, Occupy and Convert map to their own states, and any other action
    /// maps to Claimed.
    /// </summary>
    public class ClaimMapEntityCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int InteractorId; // The id of acting commander
            public int MapEntityId; // The id of the target that is going to become claimed
            /// <summary>
            /// Defaults to Claim in the constructor. ResponseBuilder turns it into the response's
            /// NewState through ConvertActionToState.
            /// </summary>
            public ClaimMapEntityAction Action;

            public Request(int interactorId, int mapEntityId, ClaimMapEntityAction action = ClaimMapEntityAction.Claim)
            {
                InteractorId = interactorId;
                MapEntityId = mapEntityId;
                Action = action;
            }

            public string GetDebugInfo()
            {
                return $"InteractorId: {InteractorId}. MapEntityId: {MapEntityId}. Action: {Action}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Fails with no code when the commander does not exist. Otherwise it passes only when
            /// four things hold: the commander's team is in its current turn, the target exists,
            /// the target has an IClaimableComponent, and the target's owning team differs from the
            /// commander's. For example, a team 2 commander targeting an entity already owned by
            /// team 2 is rejected.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var targetEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);

                var targetEntityCurrentTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);

                var interactor = _adventureFacade.Commanders.Get(request.InteractorId);

                // Checked before interactor.TeamId is read, so a missing commander returns Fail()
                // instead of throwing.
                if (interactor == null)
                    return Fail();

                var interactorTeamId = interactor.TeamId;
                
                return new ValidationResult(
                    _adventureFacade.Teams.IsInCurrentTurn(interactorTeamId)
                    && targetEntity != null
                    && targetEntity.HasComponent<IClaimableComponent>()
                    && targetEntityCurrentTeamId != interactorTeamId);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Reads the owner and status before anything changes, so the Response can carry both
            /// the old and the new values. It then queues the pact changes after the Response.
            /// </summary>
            protected override void Build(Request request, int clientID)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                var claimable = mapEntity.GetComponent<IClaimableComponent>();
                
                var teamId = _adventureFacade.MapEntities.GetOwningTeamId(mapEntity.Id);
                
                // When the claimable does not allow changes during gameplay, the team stays
                // ClaimedTeamId and only the status can change. For example, ClaimedTeamId 3 and a
                // commander from team 1 give NewTeamId 3.
                var newTeamId = claimable.AllowChangesDuringGamePlay ? _adventureFacade.Commanders.Get(request.InteractorId).TeamId : claimable.ClaimedTeamId;

                // Calls the facade's CancelConstruction directly for each child entity that has an
                // IIsBuildSiteComponent, while the response is being built, rather than queuing it
                // with Add.
                _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id)
                    .Where(c => c.HasComponent<IIsBuildSiteComponent>())
                    .ForEach(bs =>
                    {
                        _adventureFacade.Commands.CancelConstruction(bs.Id);
                    });
                
                // claimable.Status is read here before the executor overwrites it, so it becomes
                // PreviousState. teamId, the owner at build time, becomes PreviousOwnerTeamId.
                Add(new Response(newTeamId, request.InteractorId, teamId, request.MapEntityId, request.Action, claimable.Status, ConvertActionToState(request.Action)));

                // One request per direction, both with false. The claiming team gets reason
                // TookClaim and the previous owner gets HadClaimTaken.
                Add(new SetNonAggressionPactStatusCommand.Request(newTeamId, teamId, false, SetNonAggressionPactStatusCommand.Reason.TookClaim));
                Add(new SetNonAggressionPactStatusCommand.Request(teamId, newTeamId, false, SetNonAggressionPactStatusCommand.Reason.HadClaimTaken));
            }

            /// <summary>
            /// Unclaim and Claim both fall to the default arm, so both give
            /// MapEntityClaimState.Claimed.
            /// </summary>
            private MapEntityClaimState ConvertActionToState(ClaimMapEntityAction action)
            {
                return action switch
                {
                    ClaimMapEntityAction.Raze => MapEntityClaimState.Raze,
                    ClaimMapEntityAction.Occupy => MapEntityClaimState.Occupy,
                    ClaimMapEntityAction.Convert => MapEntityClaimState.Convert,
                    _ => MapEntityClaimState.Claimed
                };
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int NewTeamId; // The id of the team that is claiming the target.
            public int InteractorId; // The id of the commander that is claiming the target
            public int PreviousOwnerTeamId; // This is the team that owned the target before it was claimed
            public int MapEntityId; // The id of the target that is going to become claimed.
            public ClaimMapEntityAction Action;
            /// <summary>
            /// Set from claimable.Status at build time, while NewState comes from the requested
            /// action.
            /// </summary>
            public MapEntityClaimState PreviousState;
            public MapEntityClaimState NewState;

            public Response(int newTeamId, int interactorId, int previousOwnerTeamId, int mapEntityId, ClaimMapEntityAction action, MapEntityClaimState previousState, MapEntityClaimState newState = MapEntityClaimState.Claimed)
            {
                NewTeamId = newTeamId;
                InteractorId = interactorId;
                PreviousOwnerTeamId = previousOwnerTeamId;
                MapEntityId = mapEntityId;
                Action = action;
                PreviousState = previousState;
                NewState = newState;
            }

            public string GetDebugInfo()
            {
                return $"NewTeamId: {NewTeamId}. InteractorId: {InteractorId}. PreviousOwnerTeamId: {PreviousOwnerTeamId}. MapEntityId: {MapEntityId}. " +
                       $"Action: {Action}. PreviousState: {PreviousState}. NewState: {NewState}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The executor compares this value with the claimed entity's BlueprintId. On a match,
            /// beacon victory status is re-evaluated for all partnerships.
            /// </summary>
            private const int BeaconBlueprintId = 50;

            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IGameConfig _gameConfig;

            /// <summary>
            /// Applies the claim in order: original owner, then the status-change stamps, then the
            /// claimed team and status, then the beacon check, then exploration of the entity and
            /// its children.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(response.MapEntityId);
                var claimable = mapEntity.GetComponent<IClaimableComponent>();
                
                var originalOwnerTeamId = claimable.OriginalOwnerTeamId;
                
                // The original owner is replaced by the new team when none is recorded (-1), when
                // the recorded team is neutral, or when the action is Unclaim. Otherwise it is
                // kept. The -1 test comes first, so Teams.Get is never called with -1. For
                // example, the first claim by team 4 records 4, and a later claim by team 5 leaves
                // it at 4.
                if (originalOwnerTeamId == -1
                    || _adventureFacade.Teams.Get(originalOwnerTeamId).GetIsNeutral()
                    || response.Action == ClaimMapEntityAction.Unclaim) // e.g. if a town is unclaimed without first being claimed by anyone
                {
                    claimable.SetOriginalOwnerTeamId(response.NewTeamId);
                }
                
                // The round and the count of child entities in the Building category are stamped
                // only when the status really changes. A change of owner with the same status
                // leaves the earlier stamps in place.
                if (claimable.Status != response.NewState)
                {
                    claimable.RoundWhenStatusChanged = _adventureFacade.Teams.CurrentRound;
                    claimable.AmountOfBuildingsWhenStatusChanged =
                        _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id).Count(x => x.Category == MapEntityCategory.Building);
                }
                
                // The team and status are written after the stamp check above, because that check
                // compares against the old Status.
                claimable.SetClaimedTeam(response.NewTeamId);
                claimable.Status = response.NewState;
                if (mapEntity.BlueprintId == BeaconBlueprintId)
                {
                    WinConditionEvaluator.UpdateBeaconVictoryStatusForAllPartnerships(_adventureFacade, _gameConfig);
                }

                // Calls Level.ExploreMapEntity on the entity and then on every child, with the
                // same -1 and 1f arguments each time.
                _adventureFacade.Level.ExploreMapEntity(mapEntity, -1, 1f);                
                _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id).ForEach(c => _adventureFacade.Level.ExploreMapEntity(c, -1, 1f));
            }
        }
    }

    /// <summary>
    /// Starts construction of a building blueprint on a build site. Construction then completes
    /// after a number of turns taken from config, or at once.
    /// </summary>
    public class BuildOnBuildSiteCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes that RequestValidator passes to Fail, each tied to exactly one check.
        /// </summary>
        public const byte WrongTeam = 10;
        public const byte ParentNotClaimed = 11;
        public const byte InvalidBuildSite = 12;
        public const byte ResearchRequirementsNotMet = 13;
        public const byte CantAfford = 14;
        public const byte ParentIsBuildingAtMax = 15;
        public const byte BuildingRequirementsNotMet = 16;
        public const byte BannedBuilding = 17;
        public const byte WrongBuildSiteSize = 18;
        public const byte AlreadyConstructing = 19;
        public const byte NotAllowed = 20;
        
        public class Request : IDebuggableCommandRequest
        {
            public int BuildSiteEntityId;
            /// <summary>
            /// The blueprint id is a ushort, and the code casts it to AdventureMapEntities for the
            /// debug text and the Response.
            /// </summary>
            public ushort BlueprintToBuildId;

            public Request(int buildSiteEntityId, ushort blueprintToBuildId)
            {
                BuildSiteEntityId = buildSiteEntityId;
                BlueprintToBuildId = blueprintToBuildId;
            }

            public string GetDebugInfo()
            {
                return $"BuildSiteEntityId: {BuildSiteEntityId}. BlueprintToBuildId: {(AdventureMapEntities)BlueprintToBuildId}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IBuildingRequirementValidator _requirementValidator;
            
            /// <summary>
            /// The checks run in a fixed order, and the first one that fails returns its code.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var entityTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.BuildSiteEntityId);
                
                // -1 means the site has no owning team. The short-circuit keeps -1 away from
                // IsInCurrentTurn and returns WrongTeam.
                var isInCurrentTurn = entityTeamId != -1 && _adventureFacade.Teams.IsInCurrentTurn(entityTeamId);

                if (!isInCurrentTurn)
                    return Fail(WrongTeam);

                var mapEntity = _adventureFacade.MapEntities.Get(request.BuildSiteEntityId);
                var buildSite = mapEntity.GetComponent<IIsBuildSiteComponent>();
                var blueprint = _adventureFacade.MapEntities.GetBlueprint(request.BlueprintToBuildId);
                var parentMapEntity = _adventureFacade.MapEntities.GetParentEntity(request.BuildSiteEntityId);

                // A disabled entity, a missing build site component or a hidden site all fail as
                // InvalidBuildSite.
                if(!mapEntity.IsEnabled || buildSite == null || buildSite.IsHidden)
                    return Fail(InvalidBuildSite);

                if (buildSite.IsCurrentlyConstructing)
                    return Fail(AlreadyConstructing);
                
                // The claim, capacity, size, requirement and restriction checks all sit inside
                // this block. A site with no parent, or with a parent that has no
                // IClaimableComponent, skips all of them and reaches only the ban check.
                if (parentMapEntity != null && parentMapEntity.TryGetComponent<IClaimableComponent>(out var parentClaimable))
                {
                    // A parent in the Raze, Occupy or Convert state fails here, because only
                    // Claimed passes.
                    if (parentClaimable.Status != MapEntityClaimState.Claimed)
                        return Fail(ParentNotClaimed);

                    if(_adventureFacade.MapEntities.IsConstructingAtMaxCapacity(parentMapEntity.Id))
                        return Fail(ParentIsBuildingAtMax);

                    var buildingComponent = blueprint.GetComponentBlueprint<IsBuildingComponent>();

                    // The static data gives the Requirements object that the requirement validator
                    // checks for this site and team.
                    var staticData = (IsBuildingComponentStaticData)buildingComponent.CreateStaticData();

                    // The site's Size decides whether the blueprint's building size fits, through
                    // CanBuildOnSite.
                    if(!buildSite.Size.CanBuildOnSite(buildingComponent.Size))
                        return Fail(WrongBuildSiteSize);
                    
                    var requirementResult = _requirementValidator.Validate(request.BuildSiteEntityId, staticData.Requirements, entityTeamId);
                    
                    // Town restrictions are checked only after the requirements succeed. A result
                    // this switch does not list throws NotImplementedException instead of failing
                    // validation.
                    switch (requirementResult)
                    {
                        case BuildingRequirementProviderResponse.Success:
                            if (_adventureFacade.MapEntities.TryGetTownRestrictionsComponent(parentMapEntity.Id, out var townRestrictions) &&
                                townRestrictions.GetRestriction(TownRestrictions.RestrictBuildingBuildings))
                            {
                                return Fail(NotAllowed);
                            }
                            break;
                        case BuildingRequirementProviderResponse.CantAfford:
                            return Fail(CantAfford);
                        case BuildingRequirementProviderResponse.MissingResearch:
                            return Fail(ResearchRequirementsNotMet);
                        case BuildingRequirementProviderResponse.MissingBuilding:
                            return Fail(BuildingRequirementsNotMet);
                        default:
                            throw new NotImplementedException("Missing implementation for " + requirementResult);
                    }
                }
                
                // Check building bans at the team level.
                if (_adventureFacade.Teams.IsBanned(entityTeamId, blueprint))
                {
                    return Fail(BannedBuilding);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;
            [Inject] private IGameConfig _config;
            [Inject] private IClientSettings _clientSettings; 
            /// <summary>
            /// Works out the number of construction turns, queues the Response, withdraws the cost,
            /// and for instant builds queues one progress step.
            /// </summary>
            protected override void Build(Request request, int clientID)
            {
                var teamId = _adventureFacade.MapEntities.GetOwningTeamId(request.BuildSiteEntityId);
                var isBuilding = _adventureFacade.MapEntities.GetBlueprint(request.BlueprintToBuildId).GetComponentBlueprint<IsBuildingComponent>();

                // With the DisableBuildTimes cheat on, the size lookup is skipped, so the
                // countdown stays 1 and the build is instant.
                bool instantBuild = _clientSettings.Cheats.DisableBuildTimes;
                int turnsForConstruction = 1;
                if (!instantBuild)
                {
                    // Medium and Large read their own config keys, with defaults of 2 and 3. Every
                    // other size reads the small key, with a default of 1.
                    switch (isBuilding.Size)
                    {
                        case BuildSiteSize.Medium:
                            turnsForConstruction = _config.GetValue<int>("towns.constructionRoundsForMediumBuildings", 2);
                            break;
                        case BuildSiteSize.Large:
                            turnsForConstruction = _config.GetValue<int>("towns.constructionRoundsForLargeBuildings", 3);
                            break;
                        default:
                            turnsForConstruction = _config.GetValue<int>("towns.constructionRoundsForSmallBuildings", 1);
                            break;
                    }
                }
                // A configured 0 turns the build into an instant one with a countdown of 1. That
                // lets one UpdateConstructionProgress step take it from 1 to 0 and finish it.
                if (turnsForConstruction == 0)
                {
                    instantBuild = true;
                    turnsForConstruction = 1;
                }

                Add(new Response(request.BuildSiteEntityId, turnsForConstruction, (AdventureMapEntities)request.BlueprintToBuildId));

                // Queues one withdrawal from the site's owning team for each cost entry on the
                // blueprint. CancelConstruction reads the same cost entries to return them.
                foreach (Common.Economy.Cost.CostEntry costEntry in isBuilding.Requirements.Cost.CostEntries)
                {
                    Add(new WithdrawResourceCommand.Request(teamId, costEntry.Type, costEntry.Amount, WithdrawResourceCommand.ExpenseType.BuyBuilding));
                }

                // The progress request is queued after the Response and the withdrawals.
                if (instantBuild)
                    Add(new UpdateConstructionProgressCommand.Request(request.BuildSiteEntityId));
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int EntityId;
            public int TurnsUntilConstructed;
            public AdventureMapEntities EntityBeingConstructed;

            public Response(int entityId, int turnsUntilConstructed, AdventureMapEntities entityBeingConstructed)
            {
                EntityId = entityId;
                TurnsUntilConstructed = turnsUntilConstructed;
                EntityBeingConstructed = entityBeingConstructed;
            }

            public string GetDebugInfo()
            {
                return $"EntityId: {EntityId}. TurnsUntilConstructed: {TurnsUntilConstructed}. EntityBeingConstructed: {EntityBeingConstructed}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            /// <summary>
            /// Records one BuildingPurchase in the owning team's statistics for the current round.
            /// It then stores the countdown and the blueprint on the site, where CancelConstruction
            /// and UpdateConstructionProgress later read them.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                
                var teamId = _adventureFacade.MapEntities.GetOwningTeamId(response.EntityId);
                
                _adventureFacade.Teams.Get(teamId).Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound).BuildingPurchases.Add(new BuildingPurchase(teamId, response.EntityBeingConstructed, 1));
                
                var buildSite = _adventureFacade.MapEntities.Get(response.EntityId).GetComponent<IIsBuildSiteComponent>();

                buildSite.TurnsUntilConstructed = response.TurnsUntilConstructed;

                buildSite.EntityBeingConstructed = response.EntityBeingConstructed;
            }
        }
    }

    /// <summary>
    /// Stops construction on a build site and returns the blueprint's cost to the owning team.
    /// </summary>
    public class CancelConstructionCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int BuildSiteEntityId;

            public Request(int buildSiteEntityId)
            {
                BuildSiteEntityId = buildSiteEntityId;
            }

            public string GetDebugInfo()
            {
                return $"BuildSiteEntityId: {BuildSiteEntityId}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.BuildSiteEntityId);
                
                var entityTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.BuildSiteEntityId);

                var isInCurrentTurn = _adventureFacade.Teams.IsInCurrentTurn(entityTeamId);
                var isClientAllowed = _adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID);
                // The && binds tighter than ||. A client request fails unless the site's team is
                // in its turn and the client may make a turn, while server-created requests skip
                // that test. Any request then fails if the entity is missing, has no build site
                // component, or is not constructing.
                if (!info.isServerCreatedRequest && !(isInCurrentTurn && isClientAllowed)
                    || mapEntity == null
                    || !mapEntity.TryGetComponent<IIsBuildSiteComponent>(out var buildSite)
                    || !buildSite.IsCurrentlyConstructing)
                    return Fail();

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var buildSite = _adventureFacade.MapEntities.Get(request.BuildSiteEntityId);
                var buildSiteComponent = buildSite.GetComponent<IIsBuildSiteComponent>();

                // The Response is queued before the resource returns. EntityBeingConstructed is
                // read from the component here and is not cleared by the executor.
                Add(new Response(buildSite.Id));
                
                var entityTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.BuildSiteEntityId);

                // The blueprint id is cast back to ushort, the same id type the build request
                // carried.
                var blueprintBeingConstructed = _adventureFacade.MapEntities.GetBlueprint((ushort)buildSiteComponent.EntityBeingConstructed);
                
                var isBuilding = blueprintBeingConstructed.GetComponentBlueprint<IsBuildingComponent>();

                // Each cost entry is added back with ResourceOrigin.Sales, matching the
                // withdrawals BuildOnBuildSite made from the same entries.
                foreach (Common.Economy.Cost.CostEntry costEntry in isBuilding.Requirements.Cost.CostEntries)
                {
                    Add(new AddResourceCommand.Request(entityTeamId, costEntry.Type, costEntry.Amount, ResourceOrigin.Sales));
                }
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int EntityId;
            public Response(int entityId)
            {
                EntityId = entityId;
            }
            
            public string GetDebugInfo()
            {
                return $"EntityId: {EntityId}";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var buildSite = _adventureFacade.MapEntities.Get(response.EntityId);

                var component = buildSite.GetComponent<IIsBuildSiteComponent>();

                // -1 marks the countdown as not running. EntityBeingConstructed is left unchanged.
                component.TurnsUntilConstructed = -1;
            }
        }
    }

    /// <summary>
    /// Advances a build site's countdown by one turn and, when it runs out, replaces the site with
    /// the finished entity.
    /// </summary>
    public class UpdateConstructionProgressCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int BuildSiteEntityId;

            public Request(int buildSiteEntityId)
            {
                BuildSiteEntityId = buildSiteEntityId;
            }
            
            public string GetDebugInfo()
            {
                return $"BuildSiteEntityId: {BuildSiteEntityId}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.BuildSiteEntityId);
                // Only server-created requests pass, so clients cannot advance construction
                // themselves. The site must also exist, have a build site component and be
                // constructing.
                if (info.isServerCreatedRequest == false 
                    || mapEntity == null 
                    || !mapEntity.TryGetComponent<IIsBuildSiteComponent>(out var buildSite) 
                    || !buildSite.IsCurrentlyConstructing)
                    return Fail();

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var buildSite = _adventureFacade.MapEntities.Get(request.BuildSiteEntityId);

                var buildSiteComponent = buildSite.GetComponent<IIsBuildSiteComponent>();
                
                // The new countdown is the stored value minus one. For example, 3 becomes 2 with
                // nothing else queued, and 1 becomes 0, which completes the building.
                var turnsUntilConstructed = buildSiteComponent.TurnsUntilConstructed - 1;
                
                Add(new Response(buildSite.Id, turnsUntilConstructed));

                // Completion disables the build site entity and creates the constructed blueprint
                // at the site's position under the site's parent. The site's local blocking points
                // serve as both the blocking and the interaction points of the new entity.
                if (turnsUntilConstructed <= 0)
                {
                    Add(new DisableMapEntityCommand.Request(buildSite.Id));
                    var parentMapEntity = _adventureFacade.MapEntities.GetParentEntity(request.BuildSiteEntityId);
                    var localBlockingPoints = buildSite.GetComponent<ILocationComponent>().LocalBlockingPoints;
                    Add(new CreateAdventureMapEntityCommand.Request ((ushort)buildSiteComponent.EntityBeingConstructed, buildSite.Position, parentMapEntity.Id, -1, -1, -1)
                    {
                        LocalBlockingPoints = localBlockingPoints,
                        LocalInteractionPoints = localBlockingPoints
                    });
                }
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int EntityId;
            public int TurnsUntilConstructed;

            public Response(int entityId, int turnsUntilConstructed)
            {
                EntityId = entityId;
                TurnsUntilConstructed = turnsUntilConstructed;
            }
            
            public string GetDebugInfo()
            {
                return $"EntityId: {EntityId}. TurnsUntilConstructed: {TurnsUntilConstructed}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var buildSite = _adventureFacade.MapEntities.Get(response.EntityId);

                var component = buildSite.GetComponent<IIsBuildSiteComponent>();

                // Stores the value computed by the builder, including 0 or below on completion.
                component.TurnsUntilConstructed = response.TurnsUntilConstructed;
            }
        }
    }
}
