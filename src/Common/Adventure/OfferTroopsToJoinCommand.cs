/*
 * Offers a set of troops to a team by wrapping them in a neutral "Ghost" commander. The validator
 * accepts only server-created requests for an existing commander with at least one troop of
 * positive size. The builder then creates the ghost and its troops, caps the troops at nine, and
 * queues a Response whose executor adds them to the common adventure state. After that it queues
 * either an interactive offer to the commander's team, when that team is in turn, or an automatic
 * completion otherwise.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using Unity.Mathematics;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class OfferTroopsToJoinCommand: ICommandContainer {
        /// <summary>
        /// Failure codes passed to Fail, one per check in the validator, so a rejection shows which
        /// check failed.
        /// </summary>
        public static byte NOT_CREATED_BY_SERVER = 101;
        public static byte NO_SUCH_COMMANDER = 102;
        public static byte NO_TROOPS_TO_OFFER = 103;

        public class Request : ICommandRequest {
            public int commanderId;
            public HostileJoinType joinType;
            public TroopReference[] troopsToOffer;
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request> {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                if (!info.isServerCreatedRequest) {
                    return Fail(NOT_CREATED_BY_SERVER);
                }
                var commander = _adventureFacade.Commanders.Get(request.commanderId);
                if (commander == null) {
                    // commander was removed
                    return Fail(NO_SUCH_COMMANDER);
                }
                // Null, empty and all-zero arrays are rejected; sizes {0,0} count 0 and fail. A
                // mix such as {0,5} passes, and the builder still turns its zero-size entry into a
                // troop.
                if (request.troopsToOffer == null || request.troopsToOffer.Length == 0 || request.troopsToOffer.Count(x => x.Size > 0) <= 0) {
                    return Fail(NO_TROOPS_TO_OFFER);
                }
                return Succeed();
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request> {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID) {
                var commander = _adventureFacade.Commanders.Get(request.commanderId);
                // The commander is looked up again here, so Build depends on the validator having
                // rejected a missing commander. The ghost belongs to the neutral team.
                var ghostCommander = (CommanderState) _adventureFacade.Commanders.Create(_adventureFacade.Teams.GetNeutralTeamId, new CommanderReference("Ghost"));

                // Links the neutral ghost to the asking commander's team.
                ghostCommander.NeutralHostileJoiningTeam = commander.TeamId;
                ghostCommander.InternalState = CommanderInternalState.Hidden;
                
                // Each offered reference becomes a new troop parented to the ghost, with the same
                // team, its own size and a formation index equal to its position in the array (0,
                // 1, 2, ...).
                var ghostTroops = request.troopsToOffer.Select((reference, i) => {
                    var groupReference = new TroopReference(reference);
                    var troop = (TroopState) _adventureFacade.Troops.Create(groupReference);
                    troop.Stats.Size = reference.Size;
                    troop.FormationIndex = i;
                    troop.TeamId = ghostCommander.TeamId;
                    troop.SetParent(ghostCommander.Id, TroopParentType.Commander);
                    return troop;
                }).ToArray();

                // Offered troops must respect the existing size limit
                ghostTroops = ghostTroops.Take(9).ToArray();

                // Command is the troop count plus one, capped at nine: 3 troops give 4, and 9
                // troops give min(10, 9) = 9.
                ghostCommander.Stats.Command.Overwrite(math.min(ghostTroops.Length + 1, 9));

                Add(new Response {
                    ghostCommander = ghostCommander,
                    ghostTroops = ghostTroops,
                }, ResponseProcessType.SEQUENTIALLY);

                // The ghost's id used by both follow-up requests comes from the ghost created
                // above, which the Response added just before them puts into state.
                if (_adventureFacade.Teams.IsInCurrentTurn(commander.TeamId)) {
                    // decision is made by the asking team
                    Add(new HostileOffersToJoinCommand.Request(request.commanderId, ghostCommander.Id, request.joinType));
                } else {
                    // the team that is asking is not currently in turn, let the Game Rules automatically process this hostile join
                    Add(new CompleteHostileJoinCommand.Request(request.commanderId, ghostCommander.Id));
                }
            }
        }

        public class Response: ICommandResponse {
            public CommanderState ghostCommander;
            public TroopState[] ghostTroops;
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response> {
            [Inject] private ICommonAdventureFacade _adventure;

            /// <summary>
            /// The commander is added before the troops that were created with it as their parent.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) {
                // addition of the ghost commander and its troops
                _adventure.Commanders.Add(response.ghostCommander);
                foreach (var ghostTroop in response.ghostTroops) {
                    _adventure.Troops.Add(ghostTroop);
                }
            }
        }
    }
}
