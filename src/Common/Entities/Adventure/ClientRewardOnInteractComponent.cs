/*
 * Runs the client side of a reward-on-interact map entity. It builds the seeded reward and penalty
 * lists for the interacting commander, turns them into localized text, and picks which world menu
 * or notification to show. There are three paths: a paid reward on a first visit asks for
 * confirmation, a single skill reward with no penalty lets the player choose, and anything else
 * notifies at once. The first two paths send the interaction result only when their menu callback
 * gets a positive answer, while the third sends it directly. The two details builders reuse the
 * same seeded lookup to fill hover panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientRewardOnInteractComponent : CommonRewardOnInteractComponent, IClientMapEntityComponent
	{
		[Inject]
		private IMenuSystemManager _menuSystemManager;
		
		[Inject]
		private IJsonSerializer _jsonSerializer;
		[Inject]
		private ILocalizationHandler _localizationHandler;
		[Inject]
		private IClientAdventureFacade _clientAdventureFacade;
		[Inject]
		private IArmyFactory _armyFactory;
		[Inject]
		private IBacteriaLookup _bacteriaLookup;
		[Inject]
		private IArtifactLookup _artifactLookup;
		[Inject]
		private IWielderLookup _wielderLookup;
		[Inject]
		private ISkillLookup _skillLookup;
		[Inject]
		private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
		
		public override void Interact(int interactorId, Vector2Int interactionPoint)
		{
			var commander = AdventureFacade.Commanders.Get(interactorId);
			// The server's HandleInteractResult calls the reward and penalty lookups with the same
			// interactor, team and seed-type arguments, so both sides work from matching inputs.
			var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(interactorId, commander.TeamId, OverridableData.RandomSeedType), commander.TeamId, _aiAdventureDifficultySettings);
			var penaltyData = RuntimePenaltyUtilities.GetPenaltyData(OverridableData.Penalty, RandomSeed(interactorId, commander.TeamId, OverridableData.RandomSeedType));
			
			var faction = _clientAdventureFacade.Commanders.Get(interactorId).TeamFactionIndex;
			// A single bacteria entry anywhere in the list sets this flag, and both notification
			// paths receive it.
			var isBacteriaReward = rewardData.Any(reward => reward.RewardType == RuntimeRewardType.Bacteria);
			
			var commanderState = _clientAdventureFacade.Commanders.Get(interactorId);
			var wielderDefinition = _wielderLookup.Get(commanderState.Reference);

			string localizedHeader = _localizationHandler.GetText(Entity.NameKey);
			// The body text is resolved through the interacting commander's wielder definition
			// rather than directly through the localization handler.
			string localizedBody = wielderDefinition.TryGetCommanderText(OverridableData.LocalizationKey, _localizationHandler);

			// This holds one line per reward followed by one line per penalty. It is only shown by
			// the lore-style notification.
			string effectBody = string.Empty;
			foreach (var entry in rewardData)
			{
				effectBody += entry.GetLocalized(_clientAdventureFacade.Commanders.Get(interactorId), _jsonSerializer, _localizationHandler, FactionLookup, _armyFactory, _bacteriaLookup, _artifactLookup, _skillLookup, _clientAdventureFacade) + "\n";
			}

			foreach (var penalty in penaltyData)
			{
				effectBody += penalty.GetLocalized(_localizationHandler, FactionLookup, _clientAdventureFacade) + "\n";
			}
			// Drops the trailing separator, so two rewards give "A\nB" instead of "A\nB\n".
			effectBody = effectBody.TrimEnd('\n');
			
			
			// A cost prompt needs at least one cost entry and no earlier visit by this interactor.
			// If the cost or its entry list is null, the lifted comparison evaluates to false.
			if (OverridableData.RewardCost?.CostEntries?.Count > 0 && !DidVisit(interactorId))
			{
				

				// When the callback's Item1 is false, no interaction result is sent, so declining
				// the cost ends the interaction on the client.
				_menuSystemManager.AdventureMenusystem.ShowConfirmWorldMenu(Entity.Id, localizedHeader, localizedBody,OverridableData.RewardCost, StaticData.SoundKey)
					.Wait(result =>
				{
					if (result.Item1)
					{
						if (StaticData.PromptType == RewardPromptType.RewardWithLore)
						{
							_menuSystemManager.AdventureMenusystem.ShowWorldNotification(
								Entity.Id,
								interactorId,
								localizedHeader, localizedBody,
								effectBody, StaticData.SoundKey, isBacteriaReward);
						}
						else
						{
							if (rewardData.Count > 0)
							{
								_menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(
									interactorId,
									Entity.Id,
									rewardData, StaticData.SoundKey, isBacteriaReward);
							}

							if (penaltyData.Count > 0)
							{
								_menuSystemManager.AdventureMenusystem.ShowPenaltyWorldNotification(
									interactorId,
									Entity.Id,
									penaltyData,
									rewardData.Count == 0 ? null : StaticData.SoundKey);
							}
							
						}

						SendInteractionResult(interactorId, interactionPoint);
					}
				});
			}
			else if (penaltyData.Count == 0 && rewardData.Count == 1 &&
			         rewardData.First().RewardType is RuntimeRewardType.Skill or RuntimeRewardType.RandomSkill)
			{
				_menuSystemManager.AdventureMenusystem.ShowWorldMenu(Entity.Id, commanderState.Id, localizedHeader, localizedBody, rewardData, penaltyData, StaticData.SoundKey)
					.Wait(result =>
				{
					// A result of -1 sends nothing. Any other value is sent as the single chosen
					// index, so for example 2 becomes ChosenRewards [2].
					if (result.Item1 != -1)
					{
						var componentResult = new ChooseRewardOnInteractResult
						{
							ChosenRewards = new List<int> { result.Item1 }.ToArray()
						};
						SendInteractionResult(interactorId, interactionPoint, componentResult);
					}
				
				});

			}
			else
			{
				// With no cost prompt and no skill choice, the prompt is shown and the result is
				// sent straight away, without a callback.
				if (StaticData.PromptType == RewardPromptType.RewardWithLore)
				{
					_menuSystemManager.AdventureMenusystem.ShowWorldNotification(
						Entity.Id,
						interactorId,
						localizedHeader, localizedBody,
						effectBody, StaticData.SoundKey, isBacteriaReward);
				}
				else
				{
					if (rewardData.Count > 0)
					{
						_menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(
							interactorId,
							Entity.Id,
							rewardData, StaticData.SoundKey, isBacteriaReward);
					}

					if (penaltyData.Count > 0)
					{
						_menuSystemManager.AdventureMenusystem.ShowPenaltyWorldNotification(
							interactorId,
							Entity.Id,
							penaltyData,
							rewardData.Count == 0 ? null : StaticData.SoundKey);
					}
							
				}
					
				SendInteractionResult(interactorId, interactionPoint);
			}


			// base.Interact is reached on all three paths, after the menu requests have been made.
			base.Interact(interactorId, interactionPoint);
		}

		/// <summary>
		/// Builds hover details for a visited entity. It returns the localized reward and penalty
		/// lines plus whether the latest interactor was outside the viewer's partnership. It
		/// returns null when the entity currently yields neither rewards nor penalties.
		/// </summary>
		public override Common.Details.IDetails GetDidVisitDetails(int interactorId)
		{
			var teamId = -1;
			var commander = AdventureFacade.Commanders.Get(interactorId);
			if (commander != null)
			{
				teamId = commander.TeamId;
			}

			//Last resort if we could not determine active team from interactor
			if (teamId == -1)
			{
				// With no commander for the interactor, the first listed current team is used, or
				// 0 when there are none. For example, teams [3, 5] give team 3 for both seeds.
				teamId = AdventureFacade.Teams.CurrentTeams.FirstOrDefault()?.Id ?? 0;
			}
			
			var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(interactorId, teamId, OverridableData.RandomSeedType), teamId, _aiAdventureDifficultySettings);
			var penaltyData = RuntimePenaltyUtilities.GetPenaltyData(OverridableData.Penalty, RandomSeed(interactorId, teamId, OverridableData.RandomSeedType));
		
			if (rewardData.Count == 0 && penaltyData.Count == 0)
			{
				return null;
			}

			var lastVisitWasEnemy = false;
			var lastInteractorId = InteractionStatsExtensions.LatestInteractorId(Entity.InteractionStats);
			// An id of -1 leaves the enemy flag false. For a latest interactor with no commander,
			// team -1 is used in the partnership check.
			if (lastInteractorId != -1)
			{
				var lastTeamId = AdventureFacade.Commanders.Get(lastInteractorId)?.TeamId ?? -1;
				lastVisitWasEnemy = !AdventureFacade.Teams.IsInPartnership(teamId, lastTeamId);
			}

			// Unlike Interact, the lines stay separate entries instead of being joined with
			// newlines.
			var informationLines = new List<string>();
			foreach (var entry in rewardData)
			{
				informationLines.Add(entry.GetLocalized(_clientAdventureFacade.Commanders.Get(interactorId), _jsonSerializer, _localizationHandler, FactionLookup, _armyFactory, _bacteriaLookup, _artifactLookup, _skillLookup, _clientAdventureFacade));
			}
			foreach (var entry in penaltyData)
			{
				informationLines.Add(entry.GetLocalized(_localizationHandler, FactionLookup, _clientAdventureFacade));
			}
			
			
			return new MapEntityDidVisitDetails
			{
				NameKey = Entity.NameKey,
				InformationLines = informationLines,
				LastVisitWasEnemy = lastVisitWasEnemy
			};
		}

		/// <summary>
		/// Builds hover details shown before a visit. It returns null when there are neither
		/// rewards nor penalties. The hint and interaction type both stay None for a penalty-only
		/// entity or for a first reward type the switch does not list.
		/// </summary>
		public override Common.Details.IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
		{
			var preVisitHint = MapEntityPreVisitDetails.PreVisitHint.None;
			var teamId = -1;
			var commander = AdventureFacade.Commanders.Get(payload.InteractorId);
			if (commander != null)
			{
				teamId = commander.TeamId;
			}

			//Last resort if we could not determine active team from interactor
			if (teamId == -1)
			{
				teamId = AdventureFacade.Teams.CurrentTeams.FirstOrDefault()?.Id ?? 0;
			}
			
			var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(payload.InteractorId, teamId, OverridableData.RandomSeedType), teamId, _aiAdventureDifficultySettings);
			var penaltyData = RuntimePenaltyUtilities.GetPenaltyData(OverridableData.Penalty, RandomSeed(payload.InteractorId, teamId, OverridableData.RandomSeedType));
		
			if (rewardData.Count == 0 && penaltyData.Count == 0)
			{
				return null;
			}

			var interactionType = AdventureInteractionType.None;
			if (rewardData.Count > 0)
			{
				// Only the first reward decides. For example, a list starting with Troops gives
				// SourceOfPower with Interact, even if resources follow.
				switch (rewardData.First().RewardType)
				{
					case RuntimeRewardType.Resource:
					case RuntimeRewardType.RandomExoticResource:
						preVisitHint = MapEntityPreVisitDetails.PreVisitHint.SourceOfRiches;
						interactionType = AdventureInteractionType.Pickup;
						break;
					case RuntimeRewardType.Troops:
					case RuntimeRewardType.RandomTroopInFaction:
						preVisitHint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
						interactionType = AdventureInteractionType.Interact;
						break;
					case RuntimeRewardType.Bacteria:
						preVisitHint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
						interactionType = AdventureInteractionType.Visit;
						break;
					case RuntimeRewardType.Artifact:
					case RuntimeRewardType.RandomArtifact:
						interactionType = AdventureInteractionType.Pickup;
						preVisitHint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
						break;
					case RuntimeRewardType.Experience:
					case RuntimeRewardType.Level:
					case RuntimeRewardType.Skill:
					case RuntimeRewardType.RandomSkill:
						interactionType = AdventureInteractionType.Visit;
						preVisitHint = MapEntityPreVisitDetails.PreVisitHint.SourceOfKnowledge;
						break;
						
				}
			}
			
			// The guard and interaction visibility flags are copied from the payload unchanged.
			return new MapEntityPreVisitDetails
			{
				NameKey = Entity.NameKey,
				Hint = preVisitHint,
				IsGuarded = payload.IsGuarded,
				ShowInteraction = payload.ShowInteraction,
				InteractionType = interactionType
			};
		}

        
    }
    
}
