/*
 * Applies a reward entity's effects on the server once an interaction result arrives. It
 * regenerates the seeded reward and penalty lists for the interactor and converts each entry into
 * command requests. It processes those requests in order, withdraws any configured cost, and then
 * destroys the entity, makes it passable, or only registers the visit, depending on the configured
 * interaction effect.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerRewardOnInteractComponent : CommonRewardOnInteractComponent, IServerMapEntityComponent
	{
		[Inject]
		private IServerCommandProcessor _commandProcessor;
		
		[Inject]
		private IJsonSerializer _jsonSerializer;
		
		[Inject]
		private IArmyFactory _armyFactory;
		[Inject]
		private IArtifactLookup _artifactLookup;
		[Inject]
		private ISkillLookup _skillLookup;
		[Inject]
		private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
		
		
		/// <summary>
		/// The passed result is not read; what is granted comes only from the seeded reward and
		/// penalty lists.
		/// </summary>
		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
			// Requests are collected first and then processed in list order, so all reward
			// commands run before any penalty command.
			var commandRequests = new List<ICommandRequest>();
			var commander = AdventureFacade.Commanders.Get(interactorId);

			var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(interactorId, commander.TeamId, OverridableData.RandomSeedType), commander.TeamId, _aiAdventureDifficultySettings);

			for (int i = 0; i < rewardData.Count; i++)
			{
				var rewardContainer = rewardData[i];
				commandRequests.AddRange(RuntimeRewardUtilities.GetRequestForReward(RewardSource.Interaction, rewardContainer, commander, _jsonSerializer, _armyFactory, AdventureFacade, _artifactLookup, _skillLookup, ""));
			}

			var penaltyData = RuntimePenaltyUtilities.GetPenaltyData(OverridableData.Penalty, RandomSeed(interactorId, commander.TeamId, OverridableData.RandomSeedType));
			for (int i = 0; i < penaltyData.Count; i++)
			{
				commandRequests.AddRange(RuntimePenaltyUtilities.GetRequestForPenalty(penaltyData[i], commander, _jsonSerializer, AdventureFacade, _armyFactory));
			}

			for (int i = 0; i < commandRequests.Count; i++)
			{
				_commandProcessor.ProcessServerRequest(commandRequests[i]);
			}

			// The cost is charged to the commander's team after the rewards and penalties, with
			// one withdraw request per cost entry.
			if (OverridableData.RewardCost?.CostEntries?.Count > 0)
			{
				foreach (var cost in OverridableData.RewardCost.CostEntries)
				{
					_commandProcessor.ProcessServerRequest(new WithdrawResourceCommand.Request(commander.TeamId,
						cost.Type,
						cost.Amount,
						WithdrawResourceCommand.ExpenseType.InteractionReward));
				}
			}
			
			// Destroy removes the entity. LeavePassable clears its location blocking and then
			// falls through to LeaveBlocking, which registers this interactor's interaction with
			// the entity.
			switch (OverridableData.InteractionEffect)
			{
				case InteractionEffect.Destroy:
				{
					_commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id));
					break;
				}
				case InteractionEffect.LeavePassable:
				{
					_commandProcessor.ProcessServerRequest(new SetMapEntityLocationStatusCommand.Request()
					{
						MapEntityId = Entity.Id,
						Status = LocationComponentStatus.BlocksNone
					});
					goto case InteractionEffect.LeaveBlocking;
				}
				case InteractionEffect.LeaveBlocking: //Are also persistent as in they do not destroy after the first time
				{
					_commandProcessor.ProcessServerRequest(new RegisterMapEntityInteractionCommand.Request(interactorId, Entity.Id));
					break;
				}
				// An unlisted effect throws, but only after the rewards, penalties and cost have
				// already been processed.
				default:
					throw new System.NotImplementedException($"Missing implementation for {OverridableData.InteractionEffect}");
			}
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
			
		}
    }
    
}
