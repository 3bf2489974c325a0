using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Collections;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	///     Command for attacking an enemy commander out in the world.
	/// </summary>
	public class AttackCommanderCommand : ICommandContainer
	{
		/// <summary>
		/// Carries the client's answer to a join offer, so the same attack can be requested again
		/// with Fight or AcceptJoin.
		/// </summary>
		public enum FightOrFlightHandling
		{
			/// <summary>
			///     The client made no decision of whether to fight or join defender - i.e. we are running an army vs army battle the
			///     first time.
			/// </summary>
			NoDecisionMade,

			/// <summary>
			///     The client decided to fight the defenders.
			/// </summary>
			Fight,

			/// <summary>
			///     The client decided to join the defenders.
			/// </summary>
			AcceptJoin
		}

		#region Request
		/// <summary>
		///     Custom request required to pass additional information necessary to run this command.
		/// </summary>
		public class Request : ICommandRequest
		{
			public int AttackingCommanderId;
			public int DefendingCommanderId;
			public FightOrFlightHandling FightOrFlightHandling;
			/// <summary>
			/// Honoured only when the server created the request.
			/// </summary>
			public bool DisregardProximityCheck;
			/// <summary>
			/// Set this to skip the fight-or-flight step in the builder, so the battle is built
			/// directly.
			/// </summary>
			public bool DisregardFightOrFlight;
			/// <summary>
			/// Null or zero size means the builder chooses the map itself.
			/// </summary>
			public MapFormat DesiredMap;

			public Request(int attackingCommanderId, int defendingCommanderId, FightOrFlightHandling fightOrFlightHandling = FightOrFlightHandling.NoDecisionMade, bool disregardProximityCheck = false, bool disregardFightOrFlight = false, MapFormat desiredMap = null)
			{
				AttackingCommanderId = attackingCommanderId;
				DefendingCommanderId = defendingCommanderId;
				FightOrFlightHandling = fightOrFlightHandling;
				DisregardProximityCheck = disregardProximityCheck;
				DisregardFightOrFlight = disregardFightOrFlight;
				DesiredMap = desiredMap;
			}
		}
		#endregion

		#region Validator
		/// <summary>
		///     Validator for this command.
		/// </summary>
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] ICommonAdventureFacade _adventureFacade;

			/// <summary>
			///     Validation logic for this command.
			/// </summary>
			/// <param name="request">Command request to validate.</param>
			/// <param name="clientID">Requesting client's ID.</param>
			/// <param name="info">Additional information passed alongside the request.</param>
			/// <returns>Validation was succesful or not.</returns>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// If there's already a battle in progress; this request is invalid.
				if (_adventureFacade.Teams.IsBattlefieldOccupied())
					return Fail();

				// If the client requesting this isn't allowed to make a move; this request is invalid.
				if (!_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID) && !info.isServerCreatedRequest)
					return Fail();

				// Either lookup may return null; that case is rejected below.
				ICommanderState attacker = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
				ICommanderState defender = _adventureFacade.Commanders.Get(request.DefendingCommanderId);

				// If either the attacker or defender commander doesn't exist or is dead; this request is invalid.
				if (attacker == null || !attacker.IsAlive || defender == null || !defender.IsAlive)
					return Fail();

				// If the attacker isn't on the requesting player's team; this request is invalid.
				if (!_adventureFacade.Teams.IsInCurrentTurn(attacker.TeamId))
					return Fail();

				// If the defending commander is in a partnership with our commander; this request is invalid.
				if (_adventureFacade.Teams.IsInPartnership(defender.TeamId, attacker.TeamId))
					return Fail();

				// Check if defender is adjacent, or diagonal with at least one valid path (i.e. not cut off by a mountain).
				bool canBeAttackedFromAdjacent = false;

				// The neighbour test is skipped only when the server itself created the request. A
				// client that sets DisregardProximityCheck still goes through the test.
				if (request.DisregardProximityCheck && info.isServerCreatedRequest)
				{
					canBeAttackedFromAdjacent = true;
				}
				else
				{
					// Any of the eight neighbouring tiles qualifies only if it holds the defender,
					// is reachable across the elevation difference and is a valid static
					// destination for the attacker's team.
					canBeAttackedFromAdjacent = VectorExtensions.NeighboursRelativeEight.Any(neighbour =>
					{
						Vector2Int location = attacker.Position + neighbour;
						ICommanderState commanderInTheWay = _adventureFacade.Commanders.GetAtPoint(attacker.TeamId, location);
						if (!_adventureFacade.Level.HasValidElevationDifference(attacker.Position, location)) return false;

						if (commanderInTheWay == null || commanderInTheWay.Id != defender.Id || !_adventureFacade.Level.IsValidMoveDestinationStatic(attacker.TeamId, location)) return false;
						// A diagonal step also needs one of the two orthogonal tiles it passes
						// between to be a valid destination, so it cannot squeeze between two
						// blocked corners. For example, an attacker at (3,3) reaching a defender
						// at (4,4) needs (4,3) or (3,4) to be open.
						if (location.x != attacker.Position.x && location.y != attacker.Position.y)
						{
							Vector2Int xOffset = new Vector2Int(location.x, attacker.Position.y);
							Vector2Int yOffset = new Vector2Int(attacker.Position.x, location.y);
							return _adventureFacade.Level.IsValidMoveDestinationStatic(attacker.TeamId, xOffset) || _adventureFacade.Level.IsValidMoveDestinationStatic(attacker.TeamId, yOffset);
						}

						return true;
					});
				}

				// AcceptJoin is accepted only if the current result, computed without a pre-battle
				// trigger, is a join offer and the attacker's team can afford the cost. The
				// builder later withdraws that cost.
				if (request.FightOrFlightHandling == FightOrFlightHandling.AcceptJoin)
				{
					(FightOrFlightResult result, Cost cost) = _adventureFacade.FightOrFlight(attacker, defender, false);
					if (result != FightOrFlightResult.JoinForFree && result != FightOrFlightResult.JoinForGold)
						return Fail();
					if (!_adventureFacade.Teams.Get(attacker.TeamId).Resources.CanAffordCost(cost))
						return Fail();
				}

				// If there is no valid path to the defender; this request is invalid.
				if (!canBeAttackedFromAdjacent)
					return Fail();

				return Succeed();
			}
		}
		#endregion

		#region ResponseBuilder
		/// <summary>
		///     For each request, we create the appropriate response(s) detailing what should be done on the server and each
		///     client.
		/// </summary>
		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject] IInternalLevelSerializer _internalLevelSerializer;
			[Inject] ICommonLevelLoader _commonLevelLoader;
			[Inject] ICommonAdventureFacade _facade;
			[Inject] SongsOfConquest.Client.Settings.IClientSettings _clientSettings;
			[Inject] IServerComponentTriggerController _triggerController;
			[Inject] IWielderLookup _wielderLookup;

			protected override Async BuildAsync(Request request, int clientID)
			{
				ICommanderState attackingCommander = _facade.Commanders.Get(request.AttackingCommanderId);
				ICommanderState defendingCommander = _facade.Commanders.Get(request.DefendingCommanderId);
				ICommanderDefinition attackerDefinition = _wielderLookup.Get(attackingCommander.Reference);
				// Fake and map-entity commanders never run pre-battle triggers. Both sides must be
				// real commanders for either side to run them.
				bool attackerIsValidCommander =
					attackerDefinition.Usage != CommanderUsageType.AsFake
					&& attackerDefinition.Usage != CommanderUsageType.AsMapEntity;
				
				ICommanderDefinition defenderDefinition= _wielderLookup.Get(defendingCommander.Reference);
				bool defenderIsValidCommander =
					defenderDefinition.Usage != CommanderUsageType.AsFake
					&& defenderDefinition.Usage != CommanderUsageType.AsMapEntity;
				
				// This flag is passed on to FightOrFlight as the pre-battle flag, so the
				// fight-or-flight result can depend on whether a trigger fired.
				bool didTriggerBattle = false;
				if (attackerIsValidCommander && defenderIsValidCommander)
				{
					// The |= operator is used instead of || so that the second call always runs.
					// Each side's enabled pre-battle triggers fire against the other side, even
					// when the first side already fired.
					didTriggerBattle |= CheckAndTriggerPreBattle(attackingCommander, defendingCommander);
					didTriggerBattle |= CheckAndTriggerPreBattle(defendingCommander, attackingCommander);
				}

				// Nothing else should happen if we've decided to join or flee (since we're not fighting)
				if (!request.DisregardFightOrFlight && CheckFightOrFlight(attackingCommander, defendingCommander, request, didTriggerBattle))
					return Async.MakePrecompleted();

				// Load map from name if specified to do so
				if (ShouldLoadDesiredMap() && !string.IsNullOrEmpty(defendingCommander.WantedBattleMap))
				{
					// The response is created only when the level load completes. Callers must
					// wait on the returned Async rather than assume the response already exists.
					Async async = new();
					_commonLevelLoader.TryLoadLevel(defendingCommander.WantedBattleMap)
						.Wait(tuple => {
							// If the defender's wanted map fails to load, the fallback map is used
							// instead.
							CreateResponse(request, tuple.Item1 ? tuple.Item2 : GetBattleMapFromFacade());
							async.Complete();
						});
					return async;
				}

				CreateResponse(request, GetBattleMapFromFacade());
				return Async.MakePrecompleted();

				// A requested map counts as absent when it is null or has zero size. In that case
				// a random battle map is drawn at the defender's position from the instance seed.
				bool ShouldLoadDesiredMap() => request.DesiredMap == null || request.DesiredMap.Metadata.Size == Vector2Int.zero;
				MapFormat GetBattleMapFromFacade() => ShouldLoadDesiredMap()
					? _internalLevelSerializer.LoadRandomBattleMapAt(_clientSettings.Debug.ContentProfile, _facade.Level, defendingCommander.Position, _facade.InstanceRandomSeed)
					: request.DesiredMap;
			}

			private void CreateResponse(Request request, MapFormat map)
			{
				// Troop ids are read at response time, which can follow an asynchronous map load.
				int[] attackingTroopIds = _facade.GetAllBattlingTroopsForCommander(request.AttackingCommanderId).Select(x => x.Id).ToArray();
				int[] defendingTroopIds = _facade.GetAllBattlingTroopsForCommander(request.DefendingCommanderId).Select(x => x.Id).ToArray();

				// Attacks on real commanders carry no post-battle actions.
				Add(new Response(request.AttackingCommanderId, request.DefendingCommanderId, map, attackingTroopIds, defendingTroopIds, Array.Empty<PostBattleAction>()), ResponseProcessType.OnServerAndAllClients);
			}

			/// <summary>
			/// Checks if the defender is willing to join forces with the attacker or tries to run away
			/// </summary>
			/// <returns> True if the battle should be cancelled </returns>
			private bool CheckFightOrFlight(ICommanderState attackingCommander, ICommanderState defendingCommander, Request request, bool preBattleTrigger)
			{
				(FightOrFlightResult result, Cost cost) = _facade.FightOrFlight(attackingCommander, defendingCommander, preBattleTrigger);
				// Returning true cancels the battle. Offering a join, completing a join and
				// fleeing all stop the attack response from being built.
				switch (result)
				{
					case FightOrFlightResult.JoinForFree:

						switch (request.FightOrFlightHandling)
						{
							case FightOrFlightHandling.Fight:
								return false;
							case FightOrFlightHandling.NoDecisionMade:
								// With no decision yet, the offer is broadcast and the attack
								// stops here, waiting for a later request that carries a decision.
								Add(new SongsOfConquest.Common.Adventure.FightOrFlight.HostileOffersToJoinCommand.Response(request.AttackingCommanderId, request.DefendingCommanderId, FightOrFlight.HostileJoinType.JoinForFree),
									ResponseProcessType.OnServerAndAllClients);
								return true;
							case FightOrFlightHandling.AcceptJoin:
								JoinDefendingCommanderIntoAttacker(attackingCommander, defendingCommander);
								return true;
							default:
								throw new ArgumentOutOfRangeException($"Pre-determined decision ({request.FightOrFlightHandling}) to handle defenders joining for free is not applicable");
						}

					case FightOrFlightResult.JoinForGold:
						switch (request.FightOrFlightHandling)
						{
							case FightOrFlightHandling.Fight:
								return false;
							case FightOrFlightHandling.NoDecisionMade:
								Add(new SongsOfConquest.Common.Adventure.FightOrFlight.HostileOffersToJoinCommand.Response(request.AttackingCommanderId, request.DefendingCommanderId, FightOrFlight.HostileJoinType.Default),
									ResponseProcessType.OnServerAndAllClients);
								return true;
							case FightOrFlightHandling.AcceptJoin:
								// One withdrawal is queued per cost entry before the join is
								// completed. Affordability was already checked in the validator.
								foreach (Cost.CostEntry costEntry in cost.CostEntries)
								{
									Add(new WithdrawResourceCommand.Request(attackingCommander.TeamId, costEntry.Type, costEntry.Amount, WithdrawResourceCommand.ExpenseType.Army));
								}

								JoinDefendingCommanderIntoAttacker(attackingCommander, defendingCommander);
								return true;
							default:
								throw new ArgumentOutOfRangeException($"Pre-determined decision ({request.FightOrFlightHandling}) to handle defenders joining for gold is not applicable");
						}

					case FightOrFlightResult.Flee:
						Add(new SongsOfConquest.Common.Adventure.FightOrFlight.HostileFleeCommand.Request(request.AttackingCommanderId, request.DefendingCommanderId));
						return true;

					case FightOrFlightResult.Nothing:
					default:
						return false;
				}
			}

			private void JoinDefendingCommanderIntoAttacker(ICommanderState attackingCommander, ICommanderState joiningCommander)
			{
				Add(new CompleteHostileJoinCommand.Request(attackingCommander.Id, joiningCommander.Id));
			}

			/// <summary>
			/// Checks if we need to trigger something before anything else and triggers it
			/// </summary>
			private bool CheckAndTriggerPreBattle(ICommanderState interactingCommander, ICommanderState triggerCommander)
			{
				// Only triggers that are enabled and of type PreBattle are considered. Every one
				// that passes CanTriggerCommander fires, not just the first.
				IEnumerable<CommanderTriggerData> triggers = triggerCommander.Triggers.Where(x => x.State == CommanderTriggerState.Enabled && x.Type == CommanderTriggerType.PreBattle);
				bool didTrigger = false;
				foreach (CommanderTriggerData trigger in triggers)
				{
					if (_triggerController.CanTriggerCommander(interactingCommander, trigger).Success)
					{
						// The seed adds both commander ids to the instance seed, so it is the same
						// in both directions. For example, seed 100 with ids 5 and 7 gives 112
						// either way. The sum wraps on int overflow.
						_triggerController.GetTriggerCommandsForCommander(trigger.Delay, interactingCommander, triggerCommander, TriggerExecutedCommand.TriggerSource.CommanderPreBattleTrigger, _facade.InstanceRandomSeed + triggerCommander.Id + interactingCommander.Id).AddToResponseBuilder(this);
						didTrigger = true;
					}
				}

				return didTrigger;
			}
		}
		#endregion

		#region Response
		/// <summary>
		///     Response that will be used to create a command that will be broadcasted and executed.
		/// </summary>
		public class Response : ICommandResponse
		{
			public int AttackingCommanderId;
			public int DefendingCommanderId;
			public MapFormat Map;
			public int[] AttackingTroopIds;
			public int[] DefendingTroopIds;
			public PostBattleAction[] AttackerPostBattleActions;

			public Response(int attackingCommanderId, int defendingCommanderId, MapFormat map, int[] attackingTroopIds, int[] defendingTroopIds, PostBattleAction[] attackerPostBattleActions)
			{
				AttackingCommanderId = attackingCommanderId;
				DefendingCommanderId = defendingCommanderId;
				AttackingTroopIds = attackingTroopIds;
				DefendingTroopIds = defendingTroopIds;
				AttackerPostBattleActions = attackerPostBattleActions;
				Map = map;
			}
		}

		#endregion

		#region ResponseExecutor
		/// <summary>
		///     Response executor for this command, defines what occurs to the adventure when this response gets executed.
		/// </summary>
		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] ICommonAdventureFacade _adventureFacade;

			/// <summary>
			/// Scheduled for execution (also executed) on server as soon as command gets broadcasted,
			/// executing on other clients depends on what <see cref="ResponseProcessType"/> we marked this command with.
			/// </summary>
			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Executing this response only marks the attacker as last used.
				_adventureFacade.Commanders.SetAsLastUsed(response.AttackingCommanderId);
			}
		}
		#endregion
	}
}
