/*
 * Co-op minimap ping: a team sends a point, and the server relays it to the clients of every team
 * in that team's partnership. Validation runs in order: the co-op.enableMiniMapPings config flag
 * (false when unset), team membership unless the request is server-created, the team being alive,
 * and a partnership of more than one team. Each failed check returns its own byte code.
 */
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class PingMiniMapCommand : ICommandContainer
    {

        /// <summary>
        /// Failure codes returned by the validator; each check relies on these four values staying
        /// distinct.
        /// </summary>
        public const byte FeatureIsTurnedOff = 1;
        public const byte ClientNotInTeam = 2;
        public const byte TeamIsDead = 3;
        public const byte NotInPartnerShip = 4;

        public class Request : ICommandRequest
        {
            public int TeamId;
            public UnityEngine.Vector2Int Point;

            public Request(int teamId, UnityEngine.Vector2Int point)
            {
                TeamId = teamId;
                Point = point;
            }

        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {

            [Inject] private Fennelia.Networking.ITeamManager _teamManager;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            [Inject] private IGameConfig _gameConfig;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                
                if (!_gameConfig.GetValue("co-op.enableMiniMapPings", false))
                {
                    return Fail(FeatureIsTurnedOff);
                }
                
                if (!info.isServerCreatedRequest && !_teamManager.IsPlayerInTeam(clientID, request.TeamId))
                {
                    return Fail(ClientNotInTeam);
                }

                if (!_adventureFacade.Teams.Get(request.TeamId).IsAlive)
                {
                    return Fail(TeamIsDead);
                }

                // A null partnership array counts as zero teams, so a team alone (count 1) or with
                // no array fails with NotInPartnerShip.
                if ((_adventureFacade.Teams.GetPartnershipByTeamId(request.TeamId).TeamsInPartnership?.Length ?? 0) <= 1)
                {
                    return Fail(NotInPartnerShip);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {

            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Flattens every partnership team into its client ids; the array is passed as
                // response_process_to on the single response added.
                var clientIds = _adventureFacade.Teams.GetPartnershipByTeamId(request.TeamId).TeamsInPartnership.SelectMany(teamId =>
                    _adventureFacade.Teams.GetClientsInTeam(teamId)).ToArray();

                Add(new Response()
                {
                    TeamId = request.TeamId,
                    Point = request.Point
                },response_process_to:clientIds);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public UnityEngine.Vector2Int Point;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }

    }
}
