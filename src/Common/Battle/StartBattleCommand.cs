/*
 * Starts a battle once every participating client has reported in. Each client sends an empty
 * Request, and the server counts these in StartedClients and emits a Response when the count
 * reaches TotalClients. On a client, executing that Response may ask the local player about
 * fighting for hostiles, and any answer without success switches the defending team to the AI
 * auto-battler.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Server.Battle;
using Fennelia.Networking;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class StartBattleCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only client-sent requests pass, so the counter below grows only from client
                // requests.
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                // With TotalClients 2, the first request raises the counter to 1 and adds nothing;
                // the second raises it to 2 and adds the Response.
                _battleFacade.StartedClients++;
                if (_battleFacade.StartedClients >= _battleFacade.TotalClients)
                {
                    AddBattleResponse(new Response());
                }
            }
        }

        public class Response : ICommandResponse
        {
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [InjectOptional] private IClientAdventureFacade _adventureFacade;
            [Inject] private IGame _game;
            [InjectOptional] private IClientBattleFacade _battleFacade;
            [Inject] private ILog _log;
            [Inject] private ISystemPopups _systemPopups;
            [Inject] private Localization.ILocalizationHandler _localizationHandler;
            [Inject] private IPlatformNameManager _platformNameManager;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Both facades are optionally injected, so the executor stops on the server, when
                // either facade is unbound, or when no local team is in control.
                if (info.isServer || _battleFacade == null)
                {
                    return;
                }

                if (_adventureFacade == null || _adventureFacade.Teams.LocalTeamInControl == null)
                {
                    return;
                }

                // The question is shown only when the utility reports this client as fighting for
                // hostiles. As out parameters, code and description are assigned either way, which
                // the logging below relies on.
                if (HumansFightForHostilesUtility.IsClientFightingForHostiles(
                        _adventureFacade,
                        _battleFacade,
                        _game.client.ClientID,
                        out byte code,
                        out string description))
                {
                    _systemPopups.AskQuestion(
                        _localizationHandler.GetText("Battle/HumansFightForHostiles/Header"),
                        _localizationHandler.GetText("Battle/HumansFightForHostiles/Message",
                            _platformNameManager.GetName(_battleFacade.Teams.AttackingTeam).Highlight()),
                        _localizationHandler.GetText("Battle/HumansFightForHostiles/ConfirmButton"),
                        _localizationHandler.GetText("Battle/HumansFightForHostiles/DeclineButton"),
                        10f, InputLevel.BattleEnd).Wait(asyncResponse =>
                    {
                        // Any answer without Success, not only an explicit decline, turns on the
                        // auto-battler for the defending team.
                        if (!asyncResponse.Success)
                        {
                            _battleFacade.Commands.TurnOnAiAutoBattler(_battleFacade.Teams.DefendingTeam.Id);
                        }
                    });
                }

                if (code != 20)
                {
                    _log.Info(description);
                }
            }
        }
    }
}
