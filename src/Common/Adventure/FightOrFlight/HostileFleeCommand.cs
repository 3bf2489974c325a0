/*
 * Resolves a hostile commander fleeing from an attacker. The validator recomputes FightOrFlight
 * and accepts only a Flee result. The builder scores the encounter like a battle the attacker won
 * outright, turns that into experience, scales and caps it, and then adds entries in order. These
 * are a server-only response, post-battle triggers, the XP grant, removal of the fleeing
 * commander, and post-death triggers. The executor itself changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure.FightOrFlight
{
	public class HostileFleeCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int AttackingCommanderId;
			public int FleeingCommanderId;

			public Request(int attackingCommanderId, int fleeingCommanderId)
			{
				AttackingCommanderId = attackingCommanderId;
				FleeingCommanderId = fleeingCommanderId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(
				Request request,
				int clientID,
				ValidationInfo info)
			{
				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
				var fleeingCommander = _adventureFacade.Commanders.Get(request.FleeingCommanderId);

				// A missing commander on either side fails before FightOrFlight is called with it.
				if (attackingCommander == null || fleeingCommander == null)
					return Fail();

				(var result, var _) = _adventureFacade.FightOrFlight(attackingCommander, fleeingCommander);

				if (result != FightOrFlightResult.Flee)
				{
					return Fail();
				}

				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;
			[Inject]
			private IGameConfig _config;
			[Inject]
			private IFactionLookup _lookup;
			[Inject]
			private IServerComponentTriggerController _triggerController;
			[Inject]
			private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

			protected override void Build(Request request, int clientID)
			{
				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
				var fleeingCommander = _adventureFacade.Commanders.Get(request.FleeingCommanderId);

				// Every attacking troop is entered as alive with zero kills and its original max
				// health. The gold value is the normalized base cost of its troop reference.
				var troopResults = _adventureFacade.Commanders
					.GetArmy(request.AttackingCommanderId)
					.Select(troopState => new BattleCalculator.TroopResult
					{
						TeamId = troopState.TeamId,
						IsAlive = true,
						Kills = 0,
						MaxHealth = troopState.Stats.MaxHealth.OriginalValue,
						GoldValueForOneUnit = _lookup.GetBaseTroopCost(troopState.Reference).GetNormalizedValue()
					})
					.ToList();

				// Every fleeing troop is entered as dead, with Kills set to its own stack size.
				// This makes the fleeing army count as wholly lost in the experience calculation.
				troopResults.AddRange(_adventureFacade.Commanders
					.GetArmy(request.FleeingCommanderId)
					.Select(troopState => new BattleCalculator.TroopResult
					{
						TeamId = troopState.TeamId,
						IsAlive = false,
						Kills = troopState.Stats.Size,
						MaxHealth = troopState.Stats.MaxHealth.OriginalValue,
						GoldValueForOneUnit = _lookup.GetBaseTroopCost(troopState.Reference).GetNormalizedValue()
					}));

				// Missing config keys fall back to 500 XP for killing wielders and a 0.1
				// multiplier for killing troops.
				var experienceReward = BattleCalculator.CalculateExperience(
					attackingCommander,
					new[] { fleeingCommander },
					troopResults.ToArray(),
					_config.GetValue("wielders.experienceFromKillingWielders", 500),
					_config.GetValue("wielders.experienceMultiplierFromKillingTroops", 0.1f));
				// Apply multipliers from increased xp. 
				experienceReward = (int)Math.Round(experienceReward * _adventureFacade.Commanders.GetTotalXPMultiplier(attackingCommander) * 0.8f);
				// Apply xp limitation for AI players
				experienceReward = CommanderLevelUtility
					.LimitXpGainPossible(experienceReward, attackingCommander, _adventureFacade.Teams, _aiAdventureDifficultySettings);

				// The response is processed on the server only. It records the same capped
				// experienceReward that the AddCommanderXPCommand request below grants.
				Add(new Response(request.AttackingCommanderId, 
					request.FleeingCommanderId,
					experienceReward), ResponseProcessType.ServerOnly);
				
				var postBattleTriggers = fleeingCommander.Triggers
					.Where(x => x.State == CommanderTriggerState.Enabled
								&& x.Type == CommanderTriggerType.PostBattle);
				
				TriggerTriggers(postBattleTriggers, attackingCommander, fleeingCommander, 
					TriggerExecutedCommand.TriggerSource.CommanderPostBattleTrigger);
				
				// The XP grant is queued after the post-battle triggers and before the fleeing
				// commander's removal.
				Add(new AddCommanderXPCommand.Request(attackingCommander.Id, experienceReward, AddCommanderXPType.Default, XpSource.Other, false));
				// Here the first flag is true, whereas DisbandJoiningHostileCommanderCommand
				// passes false for the same parameter.
				Add(new RemoveCommanderCommand.Request(request.FleeingCommanderId, true, true));
				
				var postDeathTriggers = fleeingCommander.Triggers
					.Where(x => x.State == CommanderTriggerState.Enabled
					            && x.Type == CommanderTriggerType.PostDeath);

				TriggerTriggers(postDeathTriggers, attackingCommander, fleeingCommander,
					TriggerExecutedCommand.TriggerSource.CommanderPostDeathTrigger);
			}
			
			/// <summary>
			/// This works the same as the disband command's helper. Triggers that pass
			/// CanTriggerCommander add their commands to this builder, seeded with the instance
			/// seed plus both commander ids.
			/// </summary>
			private void TriggerTriggers(IEnumerable<CommanderTriggerData> triggers, ICommanderState interactingCommander, ICommanderState triggerCommander, TriggerExecutedCommand.TriggerSource triggerSource)
			{
				foreach (var triggerData in triggers)
				{
					var commanderValidator =
						_triggerController.CanTriggerCommander(interactingCommander, triggerData);

					if (commanderValidator.Success)
					{
						var postBattleTriggerCommands = _triggerController.GetTriggerCommandsForCommander(
							triggerData.Delay,
							interactingCommander,
							triggerCommander,
							triggerSource,
							_adventureFacade.InstanceRandomSeed + triggerCommander.Id + interactingCommander.Id);

						postBattleTriggerCommands.AddToResponseBuilder(this);
					}
				}
			}
		}

		public class Response : ICommandResponse
		{
			public int AttackingCommanderId;
			public int FleeingCommanderId;
			public int ExperienceReward;

			public Response(int attackingCommanderId, int fleeingCommanderId, int experienceReward)
			{
				AttackingCommanderId = attackingCommanderId;
				FleeingCommanderId = fleeingCommanderId;
				ExperienceReward = experienceReward;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			/// <summary>
			/// The executor is empty. The XP, removal and trigger effects come from the separate
			/// commands queued by the builder.
			/// </summary>
			protected override void Execute(Response response, ExecutorInfo info)
			{
			}
		}
	}
}
