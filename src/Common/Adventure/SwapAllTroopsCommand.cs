/*
 * Exchanges every troop between two commanders. The validator checks, in order: distinct ids, both
 * commanders exist, neighbouring positions, the same team, each commander's Command value at least
 * the other's troop count, and no oversized troop relying on a non-team max-size modifier. It then
 * still requires a server-created request or a client allowed to make a turn. The builder forwards
 * the two ids unchanged, and the executor re-parents both troop lists and renumbers their
 * formation indices from zero.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class SwapAllTroopsCommand: ICommandContainer {
        /// <summary>
        /// Failure codes, one per validator check, listed in the order the checks run.
        /// </summary>
        public const byte CannotTradeWithYourself = 1;
        public const byte CommanderNotFound = 2;
        public const byte NotNeighbours = 3;
        public const byte NotSameTeam = 4;
        public const byte TroopsCantFit = 5;
        public const byte TroopSizesWouldntBeValid = 6;

        public class Request: ICommandRequest {
            public int Commander1Id;
            public int Commander2Id;

            public Request(int commander1Id, int commander2Id) {
                Commander1Id = commander1Id;
                Commander2Id = commander2Id;
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                if (request.Commander1Id == request.Commander2Id) {
                    return Fail(CannotTradeWithYourself);
                }

                var commander1State = _adventureFacade.Commanders.Get(request.Commander1Id);
                var commander2State = _adventureFacade.Commanders.Get(request.Commander2Id);
                if (commander1State == null || commander2State == null) {
                    return Fail(CommanderNotFound);
                }

                var areNeighbours = _adventureFacade.Level.AreNeighbors(commander1State.Position, commander2State.Position);
                if (!areNeighbours) {
                    return Fail(NotNeighbours);
                }

                var haveSameTeamId = commander1State.TeamId == commander2State.TeamId;
                if (!haveSameTeamId) {
                    return Fail(NotSameTeam);
                }

                var commander1Troops = _adventureFacade.Troops.GetForCommander(commander1State.Id);
                var commander2Troops = _adventureFacade.Troops.GetForCommander(commander2State.Id);

                // Command limits how many troops a commander takes, not their total size. A
                // commander with Command 3 can receive a partner's 3 troops but not 4.
                var command1HasRoom = commander1State.Stats.Command.GetValue() >= commander2Troops.Count();
                var command2HasRoom = commander2State.Stats.Command.GetValue() >= commander1Troops.Count();

                if (!command1HasRoom || !command2HasRoom) {
                    return Fail(TroopsCantFit);
                }

                if (!ValidateTroopSizes(commander1Troops) || !ValidateTroopSizes(commander2Troops)) {
                    return Fail(TroopSizesWouldntBeValid);
                }

                // A request that passes every check still fails when it is client-created and that
                // client is not allowed to make a turn.
                return new ValidationResult(info.isServerCreatedRequest || _adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID));
            }

            private static bool ValidateTroopSizes(IEnumerable<ITroopState> troops)
            {
                return troops.All(ValidateTroopSize);
            }

            public static bool ValidateTroopSize(ITroopState troop)
            {
                // A troop within its unmodified maximum is valid whatever modifiers it has; size
                // 12 with an original max of 15 returns true at once.
                if (troop.Stats.Size <= troop.Stats.MaxTroopSize.OriginalValue)
                {
                    return true;
                }

                // Is larger then possible without modifiers,
                // do we have any modifiers that don't originate from teams?

                foreach (BacteriaModifier bacteria in troop.BacteriaModifiers)
                {
                    var owner = bacteria.BacteriaReferenceOwnerType;
                    if (bacteria.Type == BacteriaModifierType.TroopMaxTroopSize &&
                        !typeof(ITeamState).IsAssignableFrom(owner))
                    {
                        // This is from a non team owner, therefore the size may not be valid after the swap
                        return false;
                    }
                }

                return true;
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request> {
            protected override void Build(Request request, int clientID) {
                Add(new Response { Commander1Id = request.Commander1Id, Commander2Id = request.Commander2Id }, ResponseProcessType.SEQUENTIALLY);
            }
        }

        public class Response: ICommandResponse {
            public int Commander1Id;
            public int Commander2Id;
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) {
                var commander1Troops = _adventureFacade.Troops.GetForCommander(response.Commander1Id);
                var commander2Troops = _adventureFacade.Troops.GetForCommander(response.Commander2Id);

                // Set Commander1Id troops to Commander2Id
                var troopPosition = 0;
                foreach (var commander1Troop in commander1Troops) {
                    commander1Troop.FormationIndex = troopPosition;
                    commander1Troop.SetParent(response.Commander2Id, TroopParentType.Commander);
                    troopPosition++;
                }

                // Set Commander2Id troops to Commander1Id
                troopPosition = 0;
                foreach (var commander2Troop in commander2Troops) {
                    commander2Troop.FormationIndex = troopPosition;
                    commander2Troop.SetParent(response.Commander1Id, TroopParentType.Commander);
                    troopPosition++;
                }
            }
        }
    }
}
