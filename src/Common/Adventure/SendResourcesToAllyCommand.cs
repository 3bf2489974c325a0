/*
 * Moves an amount of one resource from one team to a partnered team as a networked command. The
 * validator checks the request in a fixed order and can attach a reason code when it rejects it.
 * On success, the response builder queues a withdrawal from the sender and then an addition to the
 * recipient, both marked as cooperative.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class SendResourcesToAllyCommand : ICommandContainer
    {
        /// <summary>
        /// These are the reason codes passed to Fail by the validator; the amount and client checks
        /// fail without a code.
        /// </summary>
        public const byte NotInPartnerShip = 1;
        public const byte CantAfford = 2;
        public const byte RecipientIsDead = 3;

        public class Request : IDebuggableCommandRequest
        {
            public int FromTeamId;
            public int ToTeamId;
            public ResourceType ResourceType;
            public int Amount;

            public Request(int fromTeamId, int toTeamId, ResourceType resourceType, int amount)
            {
                FromTeamId = fromTeamId;
                ToTeamId = toTeamId;
                ResourceType = resourceType;
                Amount = amount;
            }

            public string GetDebugInfo()
            {
                return $"FromTeamId: {FromTeamId}. ToTeamId: {ToTeamId}. ResourceType: {ResourceType}. Amount: {Amount}.";
            }
        }
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Zero or negative amounts are rejected first, so a request can never pull
                // resources from the recipient back to the sender.
                if (request.Amount <= 0)
                {
                    return Fail();
                }

                // Requests created by the server skip this check; otherwise the sending client
                // must belong to the sending team.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(request.FromTeamId, clientID))
                {
                    return Fail();
                }

                if (!_adventureFacade.Teams.IsInPartnership(request.FromTeamId, request.ToTeamId))
                {
                    return Fail(NotInPartnerShip);
                }

                ITeamState sendingTeam = _adventureFacade.Teams.Get(request.FromTeamId);
                // Affordability is checked before the recipient is alive, so an unaffordable send
                // to a dead ally reports CantAfford rather than RecipientIsDead.
                bool canAfford = sendingTeam.Resources.CanAffordResource(request.ResourceType, request.Amount);
                if (!canAfford)
                {
                    return Fail(CantAfford);
                }

                ITeamState recipientTeam = _adventureFacade.Teams.Get(request.ToTeamId);
                if (!recipientTeam.IsAlive)
                {
                    return Fail(RecipientIsDead);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Logic
            protected override void Build(Request request, int clientID)
            {
                // The withdrawal is queued before the deposit, and both carry the same request
                // amount and resource type.
                Add(new WithdrawResourceCommand.Request(
                    request.FromTeamId,
                    request.ResourceType,
                    request.Amount,
                    WithdrawResourceCommand.ExpenseType.Coop));

                Add(new AddResourceCommand.Request(
                    request.ToTeamId,
                    request.ResourceType,
                    request.Amount,
                    ResourceOrigin.Coop));
            }
        }
    }
}
