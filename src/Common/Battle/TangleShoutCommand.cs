/*
 * Applies the TangleShout bacteria for one battle stack round to each enemy within two hexes of
 * the acting troop. HasValidEnemyNearby is the range test the validator uses, and the
 * server-created request also needs the troop to exist. The builder repeats that test for each
 * enemy and queues only bacteria requests, with no battle response.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class TangleShoutCommand : ICommandContainer
    {
        /// <summary>
        /// Inclusive limit on Level.Distance: an enemy at distance 2 is affected, one at distance 3
        /// is not.
        /// </summary>
        public const int Range = 2;

        public static bool HasValidEnemyNearby(IBattleTroopState troop, Vector2Int position,
            ICommonBattleFacade facade)
        {
            // Stops at the first enemy in range. The position is passed apart from the troop, so
            // callers can test a hex other than the one it stands on.
            return facade.Troops.GetAllEnemiesOf(troop.TeamId)
                .Any(t => facade.Level.Distance(position, t.Position) <= Range);
        }

        public class Request : ICommandRequest
        {
            public int TroopId;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                IBattleTroopState troop = _battleFacade.Troops.Get(request.TroopId);
                if (troop == null)
                {
                    return Fail();
                }

                if (!TangleShoutCommand.HasValidEnemyNearby(troop, troop.Position, _battleFacade))
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                IBattleTroopState sourceTroop = _battleFacade.Troops.Get(request.TroopId);
                foreach (IBattleTroopState other in _battleFacade.Troops.GetAllEnemiesOf(sourceTroop.TeamId))
                {
                    // Same inclusive test as HasValidEnemyNearby, applied to every enemy instead
                    // of stopping at the first.
                    if (_battleFacade.Level.Distance(sourceTroop.Position, other.Position) <= Range)
                    {
                        Add(new AddBattleBacteriaCommand.Request(other.Id, other.GetType(), BacteriaTypes.TangleShout,
                            new BacteriaDuration(BacteriaDurationType.BattleStackRound, 1)));
                    }
                }
            }
        }
    }
}
