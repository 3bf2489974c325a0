/*
 * Checks on the server whether one partnership owns enough beacons and, if so, announces a beacon
 * victory for it. The validator works out the required number as the ceiling of all beacon-type
 * map entities times the configured claim percentage. It then counts the beacons owned by the
 * requested partnership and compares the two. Only when that check passes does the response
 * builder queue a WinConditionCompletedCommand request for the Beacons condition.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Linq;
using Fennelia.GameConfig;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class BeaconWinConditionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int PartnershipId;

            public Request(int partnershipId)
            {
                PartnershipId = partnershipId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private const ushort BeaconEntityType = 50;

            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            [Inject]
            private IGameConfig _gameConfig;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Rounds up, so a fraction still needs a whole beacon. For example, 7 beacons at
                // 0.5 gives 3.5, which needs 4. With no beacons on the map the requirement is 0,
                // and the count check below passes for any partnership.
                int requiredClaimedBeacon = Mathf.CeilToInt(_adventureFacade.MapEntities.GetAllOfType(BeaconEntityType).Count() * _gameConfig.GetBeaconsClaimPercentage());

                var partnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(request.PartnershipId);

                bool requiredBeaconsReachedByPartnership = _adventureFacade.MapEntities.GetAllPartnershipOwnedEntitiesOfType(partnership, BeaconEntityType).Count() >= requiredClaimedBeacon;

                // All three must hold: the check runs on the server, the server created the
                // request, and the owned count meets the requirement.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest && requiredBeaconsReachedByPartnership);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The win is credited to the partnership id carried in the request.
                Add(new WinConditionCompletedCommand.Request(request.PartnershipId, AdventureWinCondition.Beacons));
            }
        }
    }
}
