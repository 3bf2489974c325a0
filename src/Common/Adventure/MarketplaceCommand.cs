/*
 * Handles a resource trade at a marketplace. The validator checks that the sender belongs to the
 * team, that the conversion is allowed and that the team can pay. The builder then turns an
 * accepted request into two follow-up requests: a withdrawal of the source resource and a deposit
 * of the target resource. Both steps ask the marketplace system for the conversion rate with the
 * same arguments, so the cost that was checked is the cost charged as long as the rate for those
 * arguments is unchanged.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;





namespace SongsOfConquest.Common.Adventure
{
    public class MarketplaceCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MarketplaceType Type;
            public int TeamId;
            public ResourceType From;
            public ResourceType To;
            public int Amount;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IMarketplaceSystem _marketplaceSystem;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Server-created requests skip the membership check; a client may only trade for a
                // team it belongs to.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(request.TeamId, clientID))
                {
                    return Fail();
                }
                
                if (!_marketplaceSystem.CanConvert(request.Type, request.TeamId, request.From, request.To))
                {
                    return Fail();
                }
                
                MarketplaceConversionResult result = _marketplaceSystem.GetConversionRate(request.Type, request.TeamId, request.From, request.To, request.Amount);
                // Only the cost side is checked: the request passes if CanAffordResource says the
                // team can pay result.cost of the From resource.
                return new ValidationResult(_adventureFacade.Teams.Get(request.TeamId).Resources.CanAffordResource(request.From, result.cost));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IMarketplaceSystem _marketplaceSystem;
            
            protected override void Build(Request request, int clientID)
            {
                MarketplaceConversionResult result = _marketplaceSystem.GetConversionRate(request.Type, request.TeamId, request.From, request.To, request.Amount);
                
                // The withdrawal is added before the gain. For example, a rate giving cost 10 and
                // gain 2 takes 10 of From and adds 2 of To.
                Add(new WithdrawResourceCommand.Request(request.TeamId, request.From, result.cost, WithdrawResourceCommand.ExpenseType.Trading));
                Add(new AddResourceCommand.Request(request.TeamId, request.To, result.gain, ResourceOrigin.Sales));
            }
        }
    }
}
