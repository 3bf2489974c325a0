/*
 * Activates the ability of the troop whose turn it is. The validator requires an existing troop
 * that has not attacked yet, meets the ability's requirements and is the current troop. The
 * request must also come from the server or from a client on that troop's team. The builder places
 * its work between an activation-begin and an activation-complete response. It first adds the
 * ability's bacteria, then summons a map entity or a troop if the ability's category calls for it.
 * The sentinel Constants.Battle.NoPosition stands for "no position given"; summons then use the
 * tile in front of the troop.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class UseTroopAbilityCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TroopId;
			public Vector2Int Position;

			public Request(int troopId, Vector2Int? position = null)
			{
				TroopId = troopId;
				// Vector2Int cannot be null, so a missing position is stored as the NoPosition
				// sentinel; the validator turns it back into null.
				Position = position ?? Constants.Battle.NoPosition;
			}
		}

		public class Validator : AbstractCommandRequestValidator<UseTroopAbilityCommand.Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;
			[Inject] private ITroopAbilityUtility _troopAbilityUtility;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				IBattleTroopState troopState = _battleFacade.Troops.Get(request.TroopId);
				if (troopState == null)
				{
					return Fail();
				}

				// Trying to use ability when the troop has already attacked.
				if (troopState.AttacksMade > 0)
				{
					return Fail();
				}
				
				//Position must be no position, OR have a value.
				Vector2Int? pos = request.Position == Constants.Battle.NoPosition ? null : request.Position;
				
				//Check for ability requirements
				if (!_troopAbilityUtility.GetDoesMeetRequirementsForAbility(troopState.Id, pos))
				{
					return Fail();
				}
				
				//Ensure troop is current
				if (_battleFacade.Troops.Current.Id != troopState.Id)
				{
					return Fail();
				}
				
				// A client-created request passes only if that client belongs to the troop's team.
				return new ValidationResult(info.isServerCreatedRequest || _battleFacade.Teams.GetContainsClient(troopState.TeamId, clientID));
			}
		}

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			[Inject] private IServerBattleFacade _battleFacade;
			[Inject] private ITroopAbilityUtility _troopAbilityUtility;

			protected override void BuildResponse(Request request, int clientID)
			{
				IBattleTroopState troop = _battleFacade.Troops.Get(request.TroopId);

				ITroopAbilityDefinition abilityDefinition = _troopAbilityUtility.GetAbilityDefinition(troop.Id);

				// The begin response is added before the bacteria and summon requests, and the
				// complete response after them, which keeps that order.
				AddBattleResponse(new TroopAbilityActivationBeginCommand.Response(troop.Id, (TroopAbilityType)abilityDefinition.Id, request.Position), true);

				//Perform Bacteria Based Abilities
				PerformBacteriaBasedAbility(abilityDefinition, troop);
				
				//Perform Spawn Map Entities
				switch (abilityDefinition.Category)
				{
					case TroopAbilityCategory.SummonMapEntity:
						PerformMapEntitySummon(abilityDefinition, troop, request.Position);
						break;
					case TroopAbilityCategory.SummonTroop:
						PerformSummonTroop(abilityDefinition, troop, request.Position);
						break;
				}
				
				AddBattleResponse(new TroopAbilityActivationCompleteCommand.Response(troop.Id, (TroopAbilityType)abilityDefinition.Id, request.Position), true);
			}
			
			
			private void PerformSummonTroop(ITroopAbilityDefinition abilityDefinition, IBattleTroopState troop, Vector2Int position)
			{
				//By default, just put at the position in front of the troop (depending on attack or defend).
				if (position == Constants.Battle.NoPosition) {
					bool isTroopAttacking = troop.TeamId == _battleFacade.Teams.AttackingTeam.Id;
					position = troop.Position + new Vector2Int(isTroopAttacking ? 1 : -1, 0);
				}
				
				// The new troop gets both the current round and the last end-turn round from the
				// queue.
				Add(new CreateBattleTroopCommand.Request(troop.TeamId, abilityDefinition.TroopToSummon, position, _battleFacade.Queue.CurrentRound, _battleFacade.Queue.LastEndTurnRound));
			}


			private void PerformMapEntitySummon(ITroopAbilityDefinition abilityDefinition, IBattleTroopState troop, Vector2Int position)
			{
				//By default, just put at the position in front of the troop (depending on attack or defend).
				if (position == Constants.Battle.NoPosition) {
					bool isTroopAttacking = troop.TeamId == _battleFacade.Teams.AttackingTeam.Id;
					position = troop.Position + new Vector2Int(isTroopAttacking ? 1 : -1, 0);
				}

				//calculate scaling number
				int scalingValue = GetSummonScalingValue(abilityDefinition, troop);
				
				Add(new SongsOfConquest.Common.Entities.Battle.CreateBattleMapEntityCommand.Request((ushort)abilityDefinition.MapEntityToSummon, position, scalingValue, troop.TeamId));
			}


			private int GetSummonScalingValue(ITroopAbilityDefinition abilityDefinition, IBattleTroopState troop)
			{
				switch (abilityDefinition.SummonScalingType)
				{
					case TroopAbilitySummonScaling.TroopSize:
						return troop.Stats.Size;
					case TroopAbilitySummonScaling.CommanderLevel:
						// Uses the current commander's level, not a level looked up through the
						// troop.
						return _battleFacade.Commanders.Current.Level;
					default:
						// Any other scaling type throws out of BuildResponse after the begin
						// response and the bacteria request have already been added.
						throw new InvalidOperationException($"Cannot find a summon scaling value for {abilityDefinition.SummonScalingType}. This needs code!");
				}
			}
			

			private void PerformBacteriaBasedAbility(ITroopAbilityDefinition abilityDef, IBattleTroopState troop)
			{
				// Builds one entry per bacteria in the definition and sends them all in a single
				// request. A definition with no bacteria still adds a request, with an empty
				// array.
				AddBacteriaCommandEntry[] addBacteriaEntries = new AddBacteriaCommandEntry[abilityDef.Bacterias.Length];

				for (int i = 0; i < abilityDef.Bacterias.Length; ++i)
				{
					SerializableBacteriaDef bacteriaDef = abilityDef.Bacterias[i];
					addBacteriaEntries[i] = new AddBacteriaCommandEntry(troop.Id, troop.GetType(), bacteriaDef.BacteriaType, new BacteriaDuration(bacteriaDef.DurationType, bacteriaDef.DurationLength));
				}

				Add(new AddBattleBacteriaCommand.Request(addBacteriaEntries));
			}
		}
	}
}
