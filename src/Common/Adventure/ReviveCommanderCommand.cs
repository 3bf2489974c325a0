/*
 * Revives a dead commander in three stages. The validator checks the request against game state.
 * The server-side builder creates one new troop and sends a response to every client. It then
 * queues follow-up requests that reset the commander's internal state, withdraw the revive cost,
 * equip artifacts, pack the backpack and possibly resort turns. The executor adds the troops and
 * places the commander on the spawn tile. The validator and the builder each read the revive cost
 * separately from the commanders facade.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Troop;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// Tops off commander with troops and equipment, and returns commander on map.
    /// Note that the player doesn't choose the troops here.
    /// </summary>
    public class ReviveCommanderCommand : ICommandContainer
    {
        /// <summary>
        /// Names the dead commander to bring back and the map tile it should reappear on.
        /// </summary>
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public Vector2Int SpawnPosition;

            public Request(int commanderId, Vector2Int spawnPosition)
            {
                CommanderId = commanderId;
                SpawnPosition = spawnPosition;
            }
        }

        /// <summary>
        /// Codes passed to Fail by the validator, one for each check that can reject a request.
        /// </summary>
        public const byte CommanderDoesNotExist = 10;
        public const byte CommanderIsNotDead = 11;
        public const byte CommanderIsNotOwnedByClient = 12;
        public const byte CommanderIsNotInCurrentTeam = 13;
        public const byte SpawnPositionIsNotFree = 14;
        public const byte NoRoomInTeam = 15;
        public const byte CantAfford = 16;
		public const byte TooSoon = 17;
		public const byte CommanderIsBanned = 18;
		public const byte Limited = 19;

		public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Checks run in a fixed order, and the first failure decides the code. For example, a
            /// commander that is both alive and banned reports CommanderIsNotDead, not
            /// CommanderIsBanned.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                if (commander == null)
                {
                    return Fail(CommanderDoesNotExist);
                }

                if (commander.IsAlive)
                {
                    return Fail(CommanderIsNotDead);
                }

                if (_adventureFacade.Teams.IsBanned(commander.TeamId, commander.Reference))
                {
                    return Fail(CommanderIsBanned);
                }

                // The commander must have ended at least one turn while dead, so a
                // TurnsEndedAsDead of 0 fails as TooSoon.
                if (commander.TurnsEndedAsDead < 1)
                {
                    return Fail(TooSoon);
                }

                var limit = _adventureFacade.Teams.GetCommanderReviveLimit(commander.TeamId);

                // The team limit works as a minimum number of turns dead, and a limit of zero or
                // less turns the check off. Example: with limit 3, TurnsEndedAsDead 2 fails as
                // Limited, while 3 passes on to the next check.
                if (limit > 0 && commander.TurnsEndedAsDead < limit)
                {
                    return Fail(Limited);
                }

                if (!_adventureFacade.Level.IsValidMoveDestination(commander.TeamId, request.SpawnPosition))
                {
                    return Fail(SpawnPositionIsNotFree);
                }

                // Requests the server created itself skip the ownership check. A client request
                // must come from a client that belongs to the commander's team.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID))
                {
                    return Fail(CommanderIsNotOwnedByClient);
                }
                
                if (!_adventureFacade.Teams.Get(commander.TeamId).Resources.CanAffordCost(_adventureFacade.Commanders.GetReviveCost(request.CommanderId)))
                {
                    return Fail(CantAfford);
                }

                // Success is returned only when IsNotInCurrentTurn reports false for the
                // commander's team; in every other case the result is CommanderIsNotInCurrentTeam.
                if (!_adventureFacade.Teams.IsNotInCurrentTurn(commander.TeamId))
                {
                    return Succeed();
                }

                return Fail(CommanderIsNotInCurrentTeam);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private Server.Gamestate.IServerAdventureFacade _facade;
            [Inject] private IWielderLookup _wielderLookup;
            [Inject] private ITroopLookup _troopLookup;

            /// <summary>
            /// Gives the commander exactly one new troop: the cheapest unit in its definition, with
            /// a count of one, parented to the commander, in its team and in formation slot 0. That
            /// troop travels inside the response rather than being registered here; the executor
            /// adds it.
            /// </summary>
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.Commanders.Get(request.CommanderId);

                ICommanderDefinition commanderDefinition = _wielderLookup.Get(commander.Reference);
                var newTroops = new List<TroopState>();

                ITroopState newTroop = _facade.Troops.Create(GetReviveStartingUnit(commanderDefinition));
                newTroop.SetParent(commander.Id, TroopParentType.Commander);
                newTroop.TeamId = commander.TeamId;
                newTroop.FormationIndex = 0;
                newTroops.Add(newTroop as TroopState);


                Add(new Response(request.CommanderId, request.SpawnPosition, newTroops.ToArray()), ResponseProcessType.ToAll);
                // Queued after the broadcast response, so the commander's internal state returns
                // to Default as a separate command.
                Add(new ChangeCommanderInternalStateCommand.Request(commander.Id, CommanderInternalState.Default));

                var cost = _facade.Commanders.GetReviveCost(request.CommanderId);

                // Null or empty cost entries queue no withdrawal. Otherwise each entry becomes its
                // own withdrawal request, booked as a Commander expense.
                if (cost.CostEntries != null && cost.CostEntries.Count > 0)
                {
                    foreach (var costEntry in cost.CostEntries)
                    {
                        Add(new WithdrawResourceCommand.Request(commander.TeamId, costEntry.Type, costEntry.Amount, WithdrawResourceCommand.ExpenseType.Commander));
                    }
                }

                // Artifacts are equipped first, then the backpack is packed, and both run after
                // the cost withdrawals queued above.
                Add(new EquipBestArtifactsCommand.Request(request.CommanderId));
                Add(new PackBackpackCommand.Request(request.CommanderId));

                // A turn-style resort is queued only in AdaptiveSimultaneous mode and only when
                // more than one current team is a human player; with one or zero humans, nothing
                // is added.
                if (_facade.Teams.CurrentTurnStyle == TurnStyle.AdaptiveSimultaneous)
                {
                    if (_facade.Teams.CurrentTeams.Count(t => t.IsHumanPlayer()) > 1)
                    {
                        Add(new UpdateAndResortTurnStyleCommand.Request(TurnStyle.AdaptiveSimultaneous));
                    }
                }
            }

            /// <summary>
            /// Pairs each unit in the definition with its normalized cost and takes the lowest.
            /// Because OrderBy is stable, a tie keeps the unit listed first. Example: units with
            /// normalized costs 120 and 80 yield the 80 unit with a count of 1. An empty Units list
            /// makes First throw InvalidOperationException.
            /// </summary>
            private TroopReference GetReviveStartingUnit(ICommanderDefinition commanderDefinition)
            {
                var unitWithCost = commanderDefinition.Units
                    .Select(reference => (reference, cost: _troopLookup.GetDefinition(reference).Cost.GetNormalizedValue()))
                    .OrderBy(x => x.cost)
                    .First();

                return new TroopReference(unitWithCost.reference, 1);
            }
        }

        /// <summary>
        /// Sent to all clients; it carries the fully built troop states so every receiver adds
        /// identical troops.
        /// </summary>
        public class Response : ICommandResponse
        {
            public int CommanderId;
            public Vector2Int SpawnPosition;
            public TroopState[] NewTroops;

            public Response(int commanderId, Vector2Int spawnPosition, TroopState[] newTroops)
            {
                CommanderId = commanderId;
                SpawnPosition = spawnPosition;
                NewTroops = newTroops;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Troops are registered before the commander is touched. MovesTaken is then reset to
            /// 0, and the commander is placed on the requested spawn tile through UpdatePosition.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
                foreach (var newTroop in response.NewTroops)
                {
                    _adventureFacade.Troops.Add(newTroop);
                }

                var commander = _adventureFacade.Commanders.Get(response.CommanderId);
                commander.MovesTaken = 0f;
                _adventureFacade.Commanders.UpdatePosition(commander.Id, response.SpawnPosition);
            }
        }
    }
}
