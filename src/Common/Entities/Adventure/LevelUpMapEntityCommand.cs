/*
 * Raises a map entity's level by one and charges its owning team the cost of the new level.
 * RequestValidator runs an ordered chain of checks, each returning its own fail code: existence,
 * current turn, level component, building and claim state, tower difficulty, max level, bans, town
 * restrictions, then cost, research and building requirements. ResponseBuilder broadcasts the new
 * level and adds one WithdrawResourceCommand request per cost entry. The executor sets the level
 * and, for towns, settlements and buildings, records a purchase for the current round.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Zenject;


using System;

namespace SongsOfConquest.Common.Entities.Adventure 
{
    public class LevelUpMapEntityCommand : ICommandContainer
    {
        /// <summary>
        /// Each validator check maps to one of these codes. The two town restriction checks are the
        /// exception and call Fail without a code.
        /// </summary>
        public const byte MapEntityDoesntExist = 10;
        public const byte WrongTeam = 11;
        public const byte AlreadyAtMaxLevel = 12;
        public const byte MissingResearch = 13;
        public const byte CantAfford = 14;
        public const byte MissingBuilding = 15;
        public const byte NoLevelComponent = 16;
        public const byte BuildingStateNotNormal= 17;
        public const byte ClaimedStateNotClaimed = 18;
        public const byte LevelIsBanned = 19;
        public const byte AiDifficultyPreventTowerUpgrade = 20;
        
        public class Request : ICommandRequest
        {
            public int MapEntityId;

            public Request(int mapEntityId) {
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : Fennelia.Networking.AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IBuildingRequirementValidator _requirementValidator;
            [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
            [Inject] private IConvertTownTable _convertTownTable;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if(mapEntity == null)
                {
                    return Fail(MapEntityDoesntExist);
                }
                
                int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);
                // -1 stands for no owning team; such entities fail with WrongTeam, as do owners
                // whose turn it is not.
                var isOwningTeamCurrentTurn = (owningTeamId != -1 && _adventureFacade.Teams.IsInCurrentTurn(owningTeamId));
                if(!isOwningTeamCurrentTurn)
                {
                    return Fail(WrongTeam);
                }

                if(!mapEntity.TryGetComponent(out ILevelComponent levelComponent))
                {
                    return Fail(NoLevelComponent);
                }

                // Entities without a building component skip this check; any that have one must be
                // in BuildingState.Normal.
                if(mapEntity.TryGetComponent(out IIsBuildingComponent buildingComponent))
                {
                    if(buildingComponent.State != BuildingState.Normal)
                    {
                        return Fail(BuildingStateNotNormal);
                    }
                }

                // The entity's own IClaimableComponent is used if present, and otherwise the
                // parent's. If neither exists, no claim check applies.
                if(mapEntity.TryGetComponent<IClaimableComponent>(out IClaimableComponent claimableComponent))
                {
                    if(claimableComponent.Status != MapEntityClaimState.Claimed)
                    {
                        return Fail(ClaimedStateNotClaimed);
                    }
                }
                else
                {
                    var parentEntity = _adventureFacade.MapEntities.GetParentEntity(mapEntity.Id);
                    if(parentEntity != null
                        && parentEntity.TryGetComponent<IClaimableComponent>(out IClaimableComponent parentClaimableComponent))
                    {
                        if(parentClaimableComponent.Status != MapEntityClaimState.Claimed)
                        {
                            return Fail(ClaimedStateNotClaimed);
                        }
                    }
                }

                // Only blueprints that _convertTownTable maps to SmallTower1 are subject to the AI
                // difficulty setting for upgrading towers.
                if(_convertTownTable.GetBuildingType((AdventureMapEntities)mapEntity.BlueprintId) == ConvertTownBuildingType.SmallTower1)
                {
                    if(!_aiAdventureDifficultySettings.CanUpgradeTowers(owningTeamId))
                    {
                        return Fail(AiDifficultyPreventTowerUpgrade);
                    }
                }

                // Example: Level 2 with MaxLevel 3 gives nextLevel 3 and continues, while Level 3
                // gives 4 and fails with AlreadyAtMaxLevel.
                var nextLevel = levelComponent.Level + 1;
                if(nextLevel > levelComponent.MaxLevel)
                {
                    return Fail(AlreadyAtMaxLevel);
                }

                var definitionForNextLevel = levelComponent.GetDefinition(nextLevel);

                // The ban lookup is keyed by team, blueprint and the target level rather than the
                // current one.
                if(_adventureFacade.Teams.IsBanned(owningTeamId, (AdventureMapEntities)mapEntity.BlueprintId, nextLevel))
                {
                    return Fail(LevelIsBanned);
                }
                
                // Towns and settlements are blocked by RestrictTownLevelUp, and every other
                // category by RestrictBuildingLevelUp.
                if(_adventureFacade.MapEntities.TryGetTownRestrictionsComponent(request.MapEntityId, out var restrictionsComponent))
                {
                    if(mapEntity.Category.IsTownOrSettlement())
                    {
                        if(restrictionsComponent.GetRestriction(TownRestrictions.RestrictTownLevelUp))
                        {
                            return Fail();
                        }
                    }
                    else
                    {
                        if(restrictionsComponent.GetRestriction(TownRestrictions.RestrictBuildingLevelUp))
                        {
                            return Fail();
                        }
                    }
                }
                
                // Requirements for the next level are checked against the owning team last. A
                // response value not listed below throws NotImplementedException instead of
                // returning a fail code.
                var response = _requirementValidator.Validate(mapEntity.Id, definitionForNextLevel.Requirements, owningTeamId);
                switch(response)
                {
                    case BuildingRequirementProviderResponse.CantAfford:
                        return Fail(CantAfford);
                    case BuildingRequirementProviderResponse.MissingResearch:
                        return Fail(MissingResearch);
                    case BuildingRequirementProviderResponse.MissingBuilding:
                        return Fail(MissingBuilding);
                    case BuildingRequirementProviderResponse.Success:
                        return Succeed();
                    default:
                        throw new NotImplementedException("Missing implementation for " + response);
                }
            }
        }

        public class ResponseBuilder : Fennelia.Networking.AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// The builder takes the server facade, while the validator and executor use the common
            /// one.
            /// </summary>
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                var levelComponent = mapEntity.GetComponent<ILevelComponent>();
                // The next level is recomputed from current state rather than carried in the
                // request, and it is cast to byte to fit Response.NewLevel.
                var nextLevel = (byte)(levelComponent.Level + 1);
                int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);
                // The level change is added before the withdrawals; for example, a cost with two
                // entries adds one Response followed by two WithdrawResourceCommand requests.
                Add(new Response(request.MapEntityId, nextLevel), ResponseProcessType.Broadcast);

                var definitionForNextLevel = levelComponent.GetDefinition(nextLevel);
                var cost = definitionForNextLevel.Requirements.Cost;
                for(int i = 0; i < cost.CostEntries.Count; ++i)
                {
                    var entry = cost.CostEntries[i];
                    // Each withdrawal is tagged UpgradeBuilding and charged to the owning team
                    // found above, not to clientID.
                    Add(new WithdrawResourceCommand.Request(owningTeamId, entry.Type, entry.Amount, WithdrawResourceCommand.ExpenseType.UpgradeBuilding));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;
            public byte NewLevel;

            public Response(int mapEntityId, byte newLevel) 
            {
                MapEntityId = mapEntityId;
                NewLevel = newLevel;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade; 
            protected override void Execute(Response response, ExecutorInfo info) 
            {
                var mapEntity = _adventureFacade.MapEntities.Get(response.MapEntityId);
                var levelComponent = mapEntity.GetComponent<ILevelComponent>();
                levelComponent.SetLevel(response.NewLevel);

                // Other categories that have a level component change level without a statistics
                // entry.
                if(mapEntity.Category.IsTownOrSettlement()
                    || mapEntity.Category == MapEntityCategory.Building)
                {
                    int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(response.MapEntityId);
                    // A negative id, which means no owner, skips the statistics entry.
                    if(owningTeamId >= 0)
                    {
                        var team = _adventureFacade.Teams.Get(owningTeamId);
                        // The purchase is filed under the round that is current when the executor
                        // runs, with the new level.
                        var statistics = team.Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound);
                        
                        statistics.BuildingPurchases.Add(new BuildingPurchase(owningTeamId, (AdventureMapEntities)mapEntity.BlueprintId, response.NewLevel));
                    }
                }
            }
        }
    }
}
