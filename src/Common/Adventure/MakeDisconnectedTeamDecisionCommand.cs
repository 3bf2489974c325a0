/*
 * Applies the host's choice for a team whose player has disconnected: the team is either killed or
 * handed to the improved AI. The validator accepts the request only when this game is hosting. The
 * builder adds the matching kill or AI-mode request, then a response carrying the decision. During
 * an active battle it also sets the neutral team to auto-battle when no client controls it there.
 * The response executor does nothing.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class MakeDisconnectedTeamDecisionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public DisconnectedTeamDecisionType Decision;
        
            public Request(int teamId, DisconnectedTeamDecisionType decision)
            {
                TeamId = teamId;
                Decision = decision;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private IGame _game = null;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only hosting is checked; the team id and decision are not validated, so a
                // decision the builder does not handle reaches its default case.
                if (!_game.isHosting)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade = null;
            [Inject]
            private ICommonBattleFacade _battleFacade = null;
            [Inject]
            private IAiAdventureDifficultySettings _adventureDifficultySettings = null;

            protected override void Build(Request request, int clientID)
            {
                switch (request.Decision)
                {
                    case DisconnectedTeamDecisionType.Kill:
                        Add(new KillTeamCommand.Request(request.TeamId));
                        break;
                    case DisconnectedTeamDecisionType.SetAsAI:
                        // The new AI copies the highest difficulty among the existing AI teams:
                        // with AI teams at two levels it takes the greater enum value. With no AI
                        // teams it uses the settings' default.
                        AiDifficulty? difficulty = null;
                        foreach (var team in _adventureFacade.Teams.All)
                        {
                            if (team.IsAiPlayer())
                            {
                                if (!difficulty.HasValue || team.AiDifficulty > difficulty.Value)
                                {
                                    difficulty = team.AiDifficulty;
                                }
                            }
                        }
                        // The mode is set for both realms, adventure and battle.
                        Add(new SetAiModeCommand.Request(request.TeamId, AiMode.ImprovedAi, difficulty ?? _adventureDifficultySettings.GetDefaultDifficulty(), SetAiModeCommand.Realm.Both));
                        break;
                    default:
                        // Any decision other than Kill and SetAsAI throws here, before the
                        // response is added.
                        throw new System.InvalidOperationException($"The disconnect decision {request.Decision} is not implemented!");
                }
                
                Add(new Response(request.TeamId, request.Decision), ResponseProcessType.SYNCHRONOUSLY);
                
                int neutralTeam = _adventureFacade.Teams.GetNeutralTeamId;
                // Runs after either decision. When a battle is active and the neutral team has no
                // client in it, the neutral team is set to auto-battle at Worthy difficulty for
                // the battle realm only.
                if (_battleFacade.IsBattleActive && !_battleFacade.Teams.HasClient(neutralTeam))
                {
                    Add(new SetAiModeCommand.Request(_adventureFacade.Teams.GetNeutralTeamId, AiMode.AutoBattle, AiDifficulty.Worthy, SetAiModeCommand.Realm.Battle));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public DisconnectedTeamDecisionType Decision;
        
            public Response(int teamId, DisconnectedTeamDecisionType decision)
            {
                TeamId = teamId;
                Decision = decision;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Nothing runs on execute; the requests added by the builder carry the effects.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                
            }
        }
    }
}
