/*
 * Disbands a neutral hostile commander that was set to join the attacking team. The validator
 * accepts the request only when the joining commander's NeutralHostileJoiningTeam equals the
 * attacker's team. The builder then adds, in order: the response, the commander's enabled
 * PostBattle trigger commands, a removal request, and its enabled PostDeath trigger commands. The
 * response carries only the two ids, and its executor changes no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure.FightOrFlight
{
	public class DisbandJoiningHostileCommanderCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int AttackingCommanderId;
			public int JoiningCommanderToDisbandId;

			public Request(int AttackingCommanderId, int joiningCommanderToDisbandId)
			{
				this.AttackingCommanderId = AttackingCommanderId;
				JoiningCommanderToDisbandId = joiningCommanderToDisbandId;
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
				var joiningCommander = _adventureFacade.Commanders.Get(request.JoiningCommanderToDisbandId);
				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);

				if (joiningCommander.NeutralHostileJoiningTeam != attackingCommander.TeamId)
					return Fail();

				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;
			[Inject]
			private IServerComponentTriggerController _triggerController;

			protected override void Build(Request request, int clientID)
			{
				// The response is added first, so it comes ahead of every trigger and removal
				// entry this builder adds.
				Add(new Response(request.JoiningCommanderToDisbandId, request.AttackingCommanderId), ResponseProcessType.ClientAndServer);

				var joiningCommanderToDisband = _adventureFacade.Commanders.Get(request.JoiningCommanderToDisbandId);
				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);

				// Only triggers that are Enabled and of type PostBattle are passed on. The Where
				// filter runs when TriggerTriggers enumerates it.
				var postBattleTriggers = joiningCommanderToDisband.Triggers
					.Where(x => x.State == CommanderTriggerState.Enabled
								&& x.Type == CommanderTriggerType.PostBattle);
				
				TriggerTriggers(postBattleTriggers, attackingCommander, joiningCommanderToDisband, TriggerExecutedCommand.TriggerSource.CommanderPostBattleTrigger);

				// The removal is requested between the two trigger groups, so post-battle commands
				// come before it and post-death commands after it.
				Add(new RemoveCommanderCommand.Request(request.JoiningCommanderToDisbandId, false, true));

				var postDeathTiggers = joiningCommanderToDisband.Triggers
					.Where(x => x.State == CommanderTriggerState.Enabled
					            && x.Type == CommanderTriggerType.PostDeath);
				
				TriggerTriggers(postDeathTiggers, attackingCommander, joiningCommanderToDisband, TriggerExecutedCommand.TriggerSource.CommanderPostDeathTrigger);
			}

			/// <summary>
			/// For each trigger, the trigger controller decides whether the interacting commander
			/// can fire it. Triggers that pass have their commands added to this builder, and
			/// others are skipped silently. The seed is the instance seed plus both commander ids.
			/// For example, seed 1000 with ids 5 and 7 gives 1012. Every trigger in one call gets
			/// the same seed.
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
			public int JoiningCommanderId;
			public int ReceivingCommanderId;

			public Response(int joiningCommanderId, int receivingCommanderId)
			{
				JoiningCommanderId = joiningCommanderId;
				ReceivingCommanderId = receivingCommanderId;
			}
		}

		public class ResponseExecutor : ICommandResponseExecutor
		{
			/// <summary>
			/// The executor is empty, so running this response alters no game state. The effects
			/// come from the other commands the builder added.
			/// </summary>
			public void Execute(ICommandResponse response, ExecutorInfo info)
			{
			}
		}
		
	}
}
