/*
 * Removes a living team from play at the server's request. The builder works with whichever server
 * facades are injected. During an active battle it deals int.MaxValue damage to every allied troop
 * of the team. With an adventure facade present, it removes the team's troops, commanders and
 * global research, then adds a client-cosmetic response whose executor marks the team as not
 * alive. If the team is in the current turn, it also marks the team ready in the round data.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class KillTeamCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public readonly int TeamId;

            public Request(int teamId)
            {
                TeamId = teamId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var team = _adventureFacade.Teams.Get(request.TeamId);

                // A team that is unknown or already dead fails, so killing the same team twice is
                // rejected.
                if (team == null || !team.IsAlive)
                {
                    return Fail();
                }
                
                // Only server-created requests pass.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Injected
            [InjectOptional] private IServerAdventureFacade _adventureFacade;
            /// <summary>
            /// Both facades are optional, and each block in Build checks for the one it uses before
            /// touching it.
            /// </summary>
            [InjectOptional] private IServerBattleFacade _battleFacade;

            // Logic
            protected override void Build(Request request, int clientID)
            {
                // The property pattern is false when the battle facade is null, so no null check
                // is needed.
                if (_battleFacade is { IsBattleActive: true })
                {
                    foreach (IBattleTroopState troop in _battleFacade.Troops.GetAllAlliesOf(request.TeamId))
                    {
                        // int.MaxValue is the largest possible damage amount, and each allied
                        // troop gets it with the Unknown damage type.
                        Add(new DamageBattleTroopCommand.Request(troop.Id, int.MaxValue, DamageType.Unknown));
                    }
                }

                if (_adventureFacade != null)
                {
                    foreach (var troop in _adventureFacade.Troops.GetForTeam(request.TeamId))
                    {
                        // Troops are queued for removal before commanders and research.
                        Add(new RemoveTroopCommand.Request(troop.Id));
                    }
                    
                    foreach (var commander in _adventureFacade.Commanders.GetForTeam(request.TeamId, true, true))
                    {
                        Add(new RemoveCommanderCommand.Request(commander.Id, true, true));
                    }
                    
                    foreach (var researchState in _adventureFacade.Research.GetGlobal(request.TeamId, true))
                    {
                        // Added as a ready response instead of a request, using the same process
                        // type as the team's own response below.
                        Add(new RemoveResearchCommand.Response(researchState.Id), ResponseProcessType.ClientCosmetic);
                    }
                    
                    // Queued after all removals, so the team is marked dead only after its units
                    // and research are gone.
                    Add(new Response(request.TeamId), ResponseProcessType.ClientCosmetic);
                }

                // Needs the adventure facade as well; without it, no round data update is queued.
                if (_adventureFacade != null && _adventureFacade.Teams.IsInCurrentTurn(request.TeamId))
                {
                    Add(new UpdateRoundDataCommand.Request(request.TeamId, UpdateRoundDataAction.SetTeamAsReady));
                }
            }
        }

        public class Response : ICommandResponse
        {
            /// <summary>
            /// Set from the constructor's teamToKill argument.
            /// </summary>
            public int teamId;

            public Response(int teamToKill)
            {
                teamId = teamToKill;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Only the alive flag changes here; the removals come from the other queued
                // requests.
                _adventureFacade.Teams.SetTeamAliveStatus(response.teamId, false);
            }
        }
    }
}
