/*
 * Buys a research for a team at a specific map entity. The validator runs its checks in a fixed
 * order and returns the first failure code that applies: turn ownership, then existing ownership,
 * bans, difficulty limits, the entity's existence, whether the entity offers that research, and
 * finally the research definition's requirements. The builder creates the research state through
 * the server facade and emits the response. It then queues one withdraw-resource request per cost
 * entry. The executor stores the state in the shared research collection and records the purchase
 * in the team's statistics for the current round.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using static SongsOfConquest.Common.Economy.Cost;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class BuyResearchCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes passed to Fail(byte). Each is returned by exactly one check, either
        /// directly in the validator or through the requirement-result mapping.
        /// </summary>
        public const byte WrongTeam = 10;
        public const byte AlreadyOwnResearch = 11;
        public const byte MissingResearch = 12;
        public const byte CantAfford = 13;
        public const byte MissingBuilding = 14;
        public const byte BannedResearch = 15;
        public const byte LevelToLow = 16;
        public const byte BuildingDoesNotOfferAction = 17;
        public const byte ResearchBuildingNotFound = 18;
        public const byte NotAllowedDueToDifficultySetting = 19;

        public class Request : ICommandRequest
        {
            public ResearchTypes ResearchType;
            public int TeamId;
            public int MapEntityId;

            public Request(ResearchTypes researchType, int teamId, int mapEntityId)
            {
                ResearchType = researchType;
                TeamId = teamId;
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private AdventureFacade               _adventureFacade;
            [Inject] private IResearchLookup               _researchLookup;
            [Inject] private IBuildingRequirementValidator _requirementValidator;
            [Inject] private SongsOfConquest.Common.Ai.IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                int controllingTeamId = request.TeamId;

                // A team id of -1 is rejected without consulting the turn order. Any other team
                // must be in the current turn.
                bool isMyTurn = controllingTeamId != -1 && _adventureFacade.Teams.IsInCurrentTurn(controllingTeamId);
                if (!isMyTurn)
                {
                    return Fail(WrongTeam);
                }

                if (_adventureFacade.Research.HasResearch(request.ResearchType, controllingTeamId, request.MapEntityId, true))
                {
                    return Fail(AlreadyOwnResearch);
                }

                if (_adventureFacade.Teams.IsBanned(controllingTeamId, request.ResearchType))
                {
                    return Fail(BannedResearch);
                }

                if (!_aiAdventureDifficultySettings.CanBuyResearch(controllingTeamId, request.ResearchType))
                {
                    return Fail(NotAllowedDueToDifficultySetting);
                }

                // The entity lookup comes after the team-only checks. A null result stops
                // validation before GetActions would be called on it.
                IMapEntity             mapEntity         = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null)
                {
                    return Fail(ResearchBuildingNotFound);
                }
                
                // The entity must list, for this team, a BuyResearchAction for exactly the
                // requested research type. An entity that offers only other research types fails
                // with BuildingDoesNotOfferAction.
                bool offersResearchAction = mapEntity.GetActions(controllingTeamId)
                                                     .Any(action => action is BuyResearchAction researchAction
                                                                    && researchAction.GetResearchType() == request.ResearchType);
                if (!offersResearchAction)
                {
                    return Fail(BuildingDoesNotOfferAction);
                }

                var researchDef = _researchLookup.GetDefinition(request.ResearchType);

                BuildingRequirementProviderResponse requirementsCheck =
                    _requirementValidator.Validate(request.MapEntityId, researchDef.Requirements, controllingTeamId);

                // Requirement results map one-to-one onto the failure codes above. Any other enum
                // value throws instead of passing or failing.
                return requirementsCheck switch
                {
                    BuildingRequirementProviderResponse.CantAfford => Fail(CantAfford),
                    BuildingRequirementProviderResponse.MissingResearch => Fail(MissingResearch),
                    BuildingRequirementProviderResponse.MissingBuilding => Fail(MissingBuilding),
                    BuildingRequirementProviderResponse.LevelToLow => Fail(LevelToLow),
                    BuildingRequirementProviderResponse.Success => Succeed(),
                    _ => throw new NotImplementedException("Missing implementation for " + requirementsCheck.ToString())
                    
                };
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _serverFacade;
            [Inject] private IResearchLookup        _researchLookup;

            protected override void Build(Request request, int clientID)
            {
                // The entity's BlueprintId is cast to AdventureMapEntities and passed to Create
                // together with the entity's id.
                IMapEntity   mapEntity = _serverFacade.MapEntities.Get(request.MapEntityId);
                ResearchState state    =
                    (ResearchState)_serverFacade.Research.Create(request.ResearchType, request.TeamId, (AdventureMapEntities)mapEntity.BlueprintId, mapEntity.Id);
                // The response is added before the withdrawals. Each cost entry then becomes its
                // own WithdrawResourceCommand request tagged as a research expense. For example, a
                // cost listing two resource types yields one response followed by two withdraw
                // requests.
                Add(new Response(request.TeamId, state, mapEntity.Id));

                foreach (var costEntry in _researchLookup.GetDefinition(request.ResearchType).Requirements.Cost.CostEntries)
                {
                    Add(new WithdrawResourceCommand.Request(request.TeamId, costEntry.Type, costEntry.Amount, WithdrawResourceCommand.ExpenseType.Research));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int           TeamId;
            public ResearchState ResearchState;
            public int           MapEntityId;

            public Response(int teamId, ResearchState researchState, int mapEntityId)
            {
                TeamId = teamId;
                ResearchState = researchState;
                MapEntityId = mapEntityId;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // save research
                _facade.Research.Add(response.ResearchState);
                // The research type is appended to the purchase list of the round that the facade
                // reports as current at execution time.
                _facade.Teams.Get(response.TeamId).Statistics.GetRoundData(_facade.Teams.CurrentRound).ResearchPurchases.Add(response.ResearchState.Type);
            }
        }
    }
}
