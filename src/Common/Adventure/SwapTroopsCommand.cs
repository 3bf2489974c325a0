/*
 * Swaps the positions of two troops. A position is a parent, either a commander or a map entity,
 * plus a formation index. The validator requires both troops to exist with positive size, to share
 * a team that is in turn, and to sit exactly where the request says. It then needs a
 * server-created request or a client allowed to make a turn. The builder copies the request into a
 * Response. The executor updates map entity stored-troop registrations, then gives each troop the
 * other's parent and index.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class SwapTroopsCommand: ICommandContainer {
        public class Request: ICommandRequest {
            /// <summary>
            /// The fields ending in 1 hold troop 1 and its current parent and slot; the fields
            /// ending in 2 hold the other troop's.
            /// </summary>
            public int TroopId1;
            public int FormationIndex1;
            public int ParentId1;
            public TroopParentType ParentType1;
            public int TroopId2;
            public int FormationIndex2;
            public int ParentId2;
            public TroopParentType ParentType2;

            public Request(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2, int formationIndex2, int parentId2,
                TroopParentType parentType2) {
                TroopId1 = troopId1;
                FormationIndex1 = formationIndex1;
                ParentId1 = parentId1;
                ParentType1 = parentType1;
                TroopId2 = troopId2;
                FormationIndex2 = formationIndex2;
                ParentId2 = parentId2;
                ParentType2 = parentType2;
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request> {
            [Inject] private ICommonAdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                var sourceTroop = _facade.Troops.Get(request.TroopId1);
                var destinationTroop = _facade.Troops.Get(request.TroopId2);
                // A zero-size troop on either side rejects the swap, as does a source team out of
                // turn. Because both teams must match, the destination team is in turn as well.
                if (sourceTroop == null || sourceTroop.Stats.Size <= 0 || destinationTroop == null || destinationTroop.Stats.Size <= 0 ||
                    _facade.Teams.IsNotInCurrentTurn(sourceTroop.TeamId) || sourceTroop.TeamId != destinationTroop.TeamId) {
                    return Fail();
                }

                // The positions in the request must be the ones the troops currently occupy
                if (sourceTroop.ParentId != request.ParentId1 || sourceTroop.ParentType != request.ParentType1 ||
                    sourceTroop.FormationIndex != request.FormationIndex1 ||
                    destinationTroop.ParentId != request.ParentId2 || destinationTroop.ParentType != request.ParentType2 ||
                    destinationTroop.FormationIndex != request.FormationIndex2) {
                    return Fail();
                }

                // Client requests also need permission to make a turn; server-created requests
                // skip that check.
                return new ValidationResult(info.isServerCreatedRequest || _facade.Teams.IsClientAllowedToMakeTurn(clientID));
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request> {
            protected override void Build(Request request, int clientID) {
                // Straight copy of the request. The executor uses these parent ids and indices as
                // given, relying on the validator having matched them to current state.
                Add(new Response(
                    request.TroopId1,
                    request.FormationIndex1,
                    request.ParentId1,
                    request.ParentType1,
                    request.TroopId2,
                    request.FormationIndex2,
                    request.ParentId2,
                    request.ParentType2), ResponseProcessType.SEQUENTIALLY);
            }
        }

        public class Response: ICommandResponse {
            public int TroopId1;
            public int FormationIndex1;
            public int ParentId1;
            public TroopParentType ParentType1;
            public int TroopId2;
            public int FormationIndex2;
            public int ParentId2;
            public TroopParentType ParentType2;

            public Response(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2,
                int formationIndex2, int parentId2, TroopParentType parentType2) {
                TroopId1 = troopId1;
                FormationIndex1 = formationIndex1;
                ParentId1 = parentId1;
                ParentType1 = parentType1;
                TroopId2 = troopId2;
                FormationIndex2 = formationIndex2;
                ParentId2 = parentId2;
                ParentType2 = parentType2;
            }
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) {
                var troop1 = _adventureFacade.Troops.Get(response.TroopId1);
                var troop2 = _adventureFacade.Troops.Get(response.TroopId2);
                // Old parent types are read before SetParent below overwrites them.
                var oldParent1Type = troop1.ParentType;
                var oldParent2Type = troop2.ParentType;
                // A map entity parent's registry swaps one id for the other. With troop 1 stored
                // in entity 7 and troop 2 under commander 3, entity 7 drops troop 1 and registers
                // troop 2, and nothing changes for the commander.
                if (oldParent1Type == TroopParentType.MapEntity) {
                    _adventureFacade.MapEntities.UnregisterStoredTroop(response.ParentId1, response.TroopId1);
                    _adventureFacade.MapEntities.RegisterStoredTroop(response.ParentId1, response.TroopId2);
                }

                if (oldParent2Type == TroopParentType.MapEntity) {
                    _adventureFacade.MapEntities.UnregisterStoredTroop(response.ParentId2, response.TroopId2);
                    _adventureFacade.MapEntities.RegisterStoredTroop(response.ParentId2, response.TroopId1);
                }

                // Each troop takes the other's parent and slot. Assigning these directly is safe
                // only because both old positions were captured in the response before either
                // troop moved.
                troop2.SetParent(response.ParentId1, response.ParentType1);
                troop2.FormationIndex = response.FormationIndex1;
                troop1.SetParent(response.ParentId2, response.ParentType2);
                troop1.FormationIndex = response.FormationIndex2;
            }
        }
    }
}
