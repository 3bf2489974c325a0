/*
 * Drains essence from each enemy troop on a hex next to the acting troop. HasValidEnemyNearby is
 * the adjacency test the validator uses. The server-created request also needs the troop to exist
 * and its commander's essence wallet not to be flagged AlwaysEmpty. The builder walks the same
 * neighbouring hexes and queues requests only, with no battle response of its own.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class DrainEssenceCommand : ICommandContainer
    {
        /// <summary>
        /// Returns true at the first neighbouring hex that holds a troop of another team. The
        /// lookup is given the acting troop's team id, and a null result counts as an empty hex.
        /// </summary>
        public static bool HasValidEnemyNearby(IBattleTroopState troop, Vector2Int position,
            ICommonBattleTroopFacade facade)
        {
            foreach (Vector2Int neighbourPosition in position.GetNeighbourHexes())
            {
                IBattleTroopState other = facade.GetAtPoint(troop.TeamId, neighbourPosition);

                if (other != null && other.TeamId != troop.TeamId)
                {
                    return true;
                }
            }

            return false;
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

                if (!DrainEssenceCommand.HasValidEnemyNearby(troop, troop.Position, _battleFacade.Troops))
                {
                    return Fail();
                }

                if (_battleFacade.Commanders.GetForTeam(troop.TeamId).EssenceWallet.AlwaysEmpty)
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
                ICommanderState owner = _battleFacade.Commanders.GetForTeam(sourceTroop.TeamId);

                // Repeats the adjacency test inline so that every matching neighbour is handled,
                // not just the first.
                foreach (Vector2Int neighbourPosition in sourceTroop.Position.GetNeighbourHexes())
                {
                    IBattleTroopState other =
                        _battleFacade.Troops.GetAtPoint(sourceTroop.TeamId, neighbourPosition);

                    if (other != null && other.TeamId != sourceTroop.TeamId)
                    {
                        // Each adjacent enemy gets two requests. The first makes the enemy
                        // generate essence toward the acting troop's commander; the second puts a
                        // DrainEssence bacteria on it for one battle stack round.
                        Add(new TroopGenerateEssenceCommand.Request(other.Id, owner.Id, true));
                        Add(new AddBattleBacteriaCommand.Request(other.Id, other.GetType(), BacteriaTypes.DrainEssence,
                            new BacteriaDuration(BacteriaDurationType.BattleStackRound, 1)));
                    }
                }
            }
        }
    }
}
