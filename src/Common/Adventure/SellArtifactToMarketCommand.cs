/*
 * Sells a commander's artifact to a map entity that has an artifact market. The validator requires
 * the commander, the market entity with its market component, and the artifact to exist. The
 * artifact must also be owned by that commander and be unequippable, and the sender must belong to
 * the commander's team unless the team is AI. The builder adds a Response, one AddResourceCommand
 * request per entry of the artifact type's market sell value, and the formation re-sort requests.
 * The executor detaches the artifact from its owner and puts it up for sale in that market.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class SellArtifactToMarketCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int Commander;
            public int ArtifactMarket;
            public int Artifact;
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(request.Commander);
                IMapEntity artifactMarket = _adventureFacade.MapEntities.Get(request.ArtifactMarket);
                IArtifactState artifact = _adventureFacade.Artifacts.Get(request.Artifact);
                
                // All three lookups happen first. The null checks then fail in order: commander,
                // then market, then artifact.
                if (commander == null)
                {
                    return Fail();
                }
                
                if (artifactMarket == null || !artifactMarket.HasComponent<IArtifactMarketComponent>())
                {
                    return Fail();
                }
                
                if (artifact == null)
                {
                    return Fail();
                }

                // An unassigned artifact, or one owned by another commander, cannot be sold by
                // this commander.
                if (!artifact.IsAssigned || artifact.OwnerId != commander.Id)
                {
                    return Fail();
                }

                ITroopState[] troops = _adventureFacade.Troops.GetForCommander(commander.Id).ToArray();
                // Selling takes the artifact off, so the same unequip rule as a rearrange applies,
                // checked against all of the commander's troops.
                if(!artifact.CanUnequip(_bacteriaLookup, commander, troops).CanUnequip)
                {
                    return Fail();
                }

                ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);
                // Unlike RearrangeArtifactCommand, there is no pass for server-created requests: a
                // human team's request must come from one of its own clients.
                if (!team.IsAiPlayer() && !_adventureFacade.Teams.GetContainsClient(team.Id, clientID))
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override void Build(Request request, int clientID)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(request.Commander);
                IArtifactState state = _adventureFacade.Artifacts.Get(request.Artifact);
                
                // The Response is added before the payment requests and the re-sort requests.
                Add(new Response
                {
                    Commander = request.Commander,
                    ArtifactMarket = request.ArtifactMarket,
                    Artifact = request.Artifact,
                });

                // The sell value depends only on the artifact type. Each cost entry becomes its
                // own AddResourceCommand request with origin Sales, so a value in two resource
                // types adds two requests for the seller's team.
                Cost sellValue = _adventureFacade.Artifacts.GetArtifactMarketSellValue(state.Type);

                foreach (Cost.CostEntry costEntry in sellValue.CostEntries)
                {
                    Add(new AddResourceCommand.Request(commander.TeamId, costEntry.Type, costEntry.Amount, ResourceOrigin.Sales));
                }
                foreach (ICommandRequest command in ArtifactStateExtensions.ResortFormationIndexes(state.Id, _adventureFacade, _bacteriaLookup))
                {
                    Add(command);
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int Commander;
            public int ArtifactMarket;
            public int Artifact;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(response.Commander);
                IArtifactState artifact = _adventureFacade.Artifacts.Get(response.Artifact);
                // The artifact leaves the commander: its owner is set to -1 and its slot is
                // cleared, while MarketSellerTeamId keeps the selling team.
                artifact.OwnerId = -1;
                artifact.EquippedInSlot = InventorySlot.None;
                artifact.MarketSellerTeamId = commander.TeamId;
                // The validator has required the market component on this entity, and the artifact
                // id is added to that market's stock.
                _adventureFacade.MapEntities.Get(response.ArtifactMarket).GetComponent<IArtifactMarketComponent>().AddArtifactsForSale(response.Artifact);
            }
        }
    }
}
