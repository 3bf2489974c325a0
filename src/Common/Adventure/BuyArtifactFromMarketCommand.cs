/*
 * Lets a commander buy an artifact listed at a map entity carrying an artifact market component.
 * The validator checks that the commander, market and artifact exist, that the artifact is for
 * sale, that the team can pay and that the client belongs to the team. The builder queues a
 * response that delists the artifact, a pickup request for the buyer and one resource withdrawal
 * per cost entry. The executor resets the artifact's ownership fields and removes it from the
 * market.
 */
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class BuyArtifactFromMarketCommand : ICommandContainer {
        public class Request : ICommandRequest {
            /// <summary>
            /// Id of the buying commander; its team pays and receives the artifact.
            /// </summary>
            public int Commander;
            /// <summary>
            /// Id of the map entity whose artifact market lists the artifact.
            /// </summary>
            public int ArtifactMarket;
            public int Artifact;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            /// <summary>
            /// Any missing entity, absent market component, unlisted artifact, unaffordable cost or
            /// client outside the commander's team fails validation.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                var commanderState = _adventureFacade.Commanders.Get(request.Commander);
                var marketEntity = _adventureFacade.MapEntities.Get(request.ArtifactMarket);
                var artifact = _adventureFacade.Artifacts.Get(request.Artifact);
                
                if (commanderState == null) {
                    return Fail();
                }

                if (marketEntity == null || !marketEntity.TryGetComponent<IArtifactMarketComponent>(out var market)) {
                    return Fail();     
                }
                
                if (artifact == null) {
                    return Fail();
                }

                // Existing as an artifact is not enough; it must be among this market's items for
                // sale.
                if (!market.ArtifactsForSale.Contains(request.Artifact)) {
                    return Fail();
                }

                // Check if we can afford
                Cost cost = _adventureFacade.Artifacts.GetArtifactMarketBuyCost(artifact, commanderState);
                if (!_adventureFacade.Teams.Get(commanderState.TeamId).Resources.CanAffordCost(cost)) {
                    return Fail();
                }

                var team = _adventureFacade.Teams.Get(commanderState.TeamId);
                // AI teams have no client, so the client membership check applies only to human
                // teams.
                if (!team.IsAiPlayer() && !_adventureFacade.Teams.GetContainsClient(team.Id, clientID))
                    return Fail();
                
                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            /// <summary>
            /// Request order matters: the delisting response comes first and is marked
            /// BeforeExecute, then the pickup, then the payments.
            /// </summary>
            protected override void Build(Request request, int clientID) {
                var commanderState = _adventureFacade.Commanders.Get(request.Commander);
                var artifact = _adventureFacade.Artifacts.Get(request.Artifact);

                Add(new Response {
                    ArtifactMarket = request.ArtifactMarket,
                    Artifact = request.Artifact,
                    CommanderId = request.Commander
                }, ResponseProcessType.BeforeExecute);   
                
                Add(new PickupArtifactCommand.Request(request.Artifact, request.Commander));
                
                // The cost is recalculated with the same inputs the validator used, so the amounts
                // withdrawn match what was checked.
                Cost cost = _adventureFacade.Artifacts.GetArtifactMarketBuyCost(artifact, commanderState);
                foreach (var c in cost.CostEntries) {
                    // One withdrawal per resource type in the cost, each tagged as an artifact
                    // expense.
                    Add(new WithdrawResourceCommand.Request(commanderState.TeamId, c.Type, c.Amount, WithdrawResourceCommand.ExpenseType.Artifact));
                }
            }
        }
        
        public class Response: ICommandResponse {
            public int ArtifactMarket;
            public int Artifact;
            public int CommanderId;
        }
        
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            /// <summary>
            /// Clears the owner, equipped slot and seller team so the artifact is unowned and
            /// unlisted before the pickup request assigns it.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) {
                var artifact = _adventureFacade.Artifacts.Get(response.Artifact);
                artifact.OwnerId = -1;
                artifact.EquippedInSlot = InventorySlot.None;
                artifact.MarketSellerTeamId = -1;
                var arti = _adventureFacade.MapEntities.Get(response.ArtifactMarket);
                // Only this artifact is removed; other items for sale stay listed.
                arti.GetComponent<IArtifactMarketComponent>().RemoveArtifacts(new[] { response.Artifact });
            }
        }
    }
}
