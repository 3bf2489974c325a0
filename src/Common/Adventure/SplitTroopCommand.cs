using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// Moves SizeToSplit units from a troop into the slot at NewFormationIndex of the destination
    /// parent. Depending on that slot and the amount, it merges, creates, or relocates.
    /// </summary>
    public class SplitTroopCommand: ICommandContainer {
        public class Request: ICommandRequest {
            public int TroopId;
            public int SizeToSplit;
            public int NewFormationIndex;
            public int DestinationParentId;
            public TroopParentType DestinationParentType;

            public Request(int troopId, int sizeToSplit, int newFormationIndex, int destinationParentId, TroopParentType destinationParentType) {
                TroopId = troopId;
                SizeToSplit = sizeToSplit;
                NewFormationIndex = newFormationIndex;
                DestinationParentId = destinationParentId;
                DestinationParentType = destinationParentType;
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request> {
            [Inject] private ICommonAdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                // Server-created troop splits won't check for IsTurn setup
                if (!info.isServerCreatedRequest && !_facade.Teams.IsClientAllowedToMakeTurn(clientID)) {
                    return Fail();
                }

                // Zero or negative amounts are rejected; a negative split would grow the source
                // troop.
                if (request.SizeToSplit <= 0) {
                    return Fail();
                }

                var troop = _facade.Troops.Get(request.TroopId);
                // Splitting the whole troop is allowed (size minus split equals 0); the builder
                // treats this as a destructive split.
                if (troop == null || troop.Stats.Size - request.SizeToSplit < 0) {
                    return Fail();
                }

                var troopTeam = _facade.Teams.Get(troop.TeamId);
                var isNeutralTroop = troopTeam.GetIsNeutral();
                var isMovingToNeutralCommander = request.DestinationParentType == TroopParentType.Commander
                    && _facade.Teams.Get(_facade.Commanders.Get(request.DestinationParentId).TeamId).GetIsNeutral();

                // Troops deployed in non-current turns can move when a battle is expected
                if (_facade.Teams.IsNotInCurrentTurn(troop.TeamId) && !isNeutralTroop && !isMovingToNeutralCommander && !info.isServerCreatedRequest) {
                    return Fail();
                }

                // Only applies when units leave their current commander; rearranging within the
                // same commander and neutral troops skip this rule.
                if (!isNeutralTroop && troop.ParentType == TroopParentType.Commander && request.DestinationParentId != troop.ParentId) {
                    // Can't remove last troop from parent
                    var parentCommander = _facade.Commanders.Get(troop.ParentId);
                    var parentCommanderTroopSize = _facade.Troops.GetForCommander(parentCommander.Id).Sum(unit => unit.Stats.Size);

                    // The commander must keep at least one unit across all its troops. For
                    // example, with 5 units in total, splitting 4 leaves 1 and passes, while
                    // splitting 5 fails.
                    if (parentCommanderTroopSize <= 1 || parentCommanderTroopSize - request.SizeToSplit < 1) {
                        return Fail();
                    }
                }

                // check if exists, should always be on the new formation position, and I can get it by index
                var targetTroop = _facade.GetChildTroops(request.DestinationParentId, request.DestinationParentType)
                    .SingleOrDefault(x => x.FormationIndex == request.NewFormationIndex);

                // check if I can accept more / I am not trying to reach +99
                var maxSize = _facade.GetMaxTroopSize(troop.Reference, request.DestinationParentType, request.DestinationParentId);

                // if target exists, needs to be the same reference, and needs to see if it fits the new size
                if (targetTroop != null) {
                    if (targetTroop.Reference != troop.Reference) {
                        // split needs to only happen between same reference troops
                        return Fail();
                    }

                    // Destinations under a neutral commander skip the max-size check, here and in
                    // the else branch.
                    if (!isMovingToNeutralCommander && targetTroop.Stats.Size + request.SizeToSplit > maxSize) {
                        return Fail();
                    }
                }
                // if target is null, I need to check if this new troop will fit before execution
                else if (!isMovingToNeutralCommander && request.SizeToSplit > maxSize) {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request> {
            [Inject] private ICommonAdventureFacade _facade;

            protected override void Build(Request request, int clientID) {
                var troop = _facade.Troops.Get(request.TroopId);
                ITroopState targetTroop = null;

                // Only Commander and MapEntity destinations are looked up; any other parent type
                // leaves targetTroop null.
                switch (request.DestinationParentType) {
                    case TroopParentType.Commander:
                        targetTroop = _facade.Troops.GetForCommander(request.DestinationParentId)
                            .SingleOrDefault(x => x.FormationIndex == request.NewFormationIndex);
                        break;
                    case TroopParentType.MapEntity:
                        targetTroop = _facade.MapEntities.GetStoredTroops(request.DestinationParentId)
                            .SingleOrDefault(x => x.FormationIndex == request.NewFormationIndex);
                        break;
                }

                // True when every unit moves, so no remainder is left in the source troop.
                var performingDestructiveSplit = troop.Stats.Size - request.SizeToSplit == 0;

                // An empty slot with a whole-troop move creates nothing here; the source troop
                // itself is relocated in the final else.
                if (targetTroop == null) {
                    if (!performingDestructiveSplit) {
                        // AddTroop creates a troop (if it doesn't exist) and also moves troop from the Hud to that slot in the Commander (client side)
                        Add(new AddTroopCommand.Request(
                            request.DestinationParentId,
                            request.DestinationParentType,
                            troop.Reference.FactionIndex,
                            troop.Reference.UnitIndex,
                            request.SizeToSplit,
                            troop.Reference.UpgradeType,
                            request.NewFormationIndex
                        ));
                    }
                } else {
                    // Same-reference merge into the occupied slot; the validator already checked
                    // the combined size.
                    Add(new IncreaseTroopSizeCommand.Request(targetTroop.Id, request.SizeToSplit));
                }
                // if quantity == 0 remove troop from Commander/Clean Up
                if (performingDestructiveSplit && targetTroop != null) {
                    // All units were merged into the target, so the emptied source troop is
                    // removed.
                    Add(new RemoveTroopCommand.Request(troop.Id));
                }
                // if quantity > 0 we need to remove the split amount from the previous troop
                else if (!performingDestructiveSplit) {
                    // A partial split shrinks the source by applying the split amount as a
                    // negative increase.
                    Add(new IncreaseTroopSizeCommand.Request(troop.Id, request.SizeToSplit * -1));
                }
                // this is "moving", because destination was hud-troops
                else {
                    // Reached only for a whole-troop move into an empty slot: the troop keeps its
                    // id and changes parent and index.
                    Add(new ChangeTroopFormationCommand.Request(troop.Id, request.NewFormationIndex, request.DestinationParentId, request.DestinationParentType));
                }
            }
        }
    }
}
