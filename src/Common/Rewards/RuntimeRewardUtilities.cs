/*
 * Turns reward definitions into the command requests that grant them. GetRewardData extracts one
 * container per reward entry, all sharing one seed. GetRequestForReward maps a container to a list
 * of requests by its RewardType, throwing when a commander-only reward targets another recipient
 * or when the type has no case. Troop rewards go through AddRequestForTroops, which either offers
 * the troops to join or fills and grows the commander's stacks directly.
 * GetNextSkillLevelForCommander is also used by RuntimeRewardExtensions, so displayed and granted
 * skill levels follow the same cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Server.Map;
using UnityEngine;
using SongsOfConquest.Common.Army;
using Debug = UnityEngine.Debug;

namespace SongsOfConquest.Common.Rewards {
  public static class RuntimeRewardUtilities {
    /// <summary>
    /// Every entry receives the same seed, interacting team and difficulty settings; the defaults
    /// -1 and null are passed through unchanged to ExtractReward.
    /// </summary>
    public static List<RuntimeRewardDataContainer> GetRewardData(this RuntimeReward reward, int randomSeed, int interactingTeam = -1, Ai.IAiAdventureDifficultySettings aiAdventureDifficultySettings = null) {
      return reward.RewardDataList.Select(r => r.ExtractReward(randomSeed, interactingTeam, aiAdventureDifficultySettings)).ToList();
    }

    /// <summary>
    /// The returned list usually holds one request, but troop rewards can yield several or none and
    /// skill rewards can yield none. errorIdentifier is only appended to exception messages.
    /// </summary>
    public static List<ICommandRequest> GetRequestForReward(RewardSource source, RuntimeRewardDataContainer rewardContainer, IBacteriaOwner rewardRecipient, IJsonSerializer jsonSerializer, IArmyFactory armyFactory, ICommonAdventureFacade adventureFacade, IArtifactLookup artifactLookup, ISkillLookup skillLookup, string errorIdentifier = "") {
      var list = new List<ICommandRequest>();

      switch (rewardContainer.RewardType) {
        case RuntimeRewardType.Troops:
          if (rewardRecipient is not ICommanderState commander) {
            throw new InvalidOperationException("(Troop) Cannot reward troop to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataTroops = (RuntimeRewardTroops) rewardContainer.RewardData;

          // Troops are copied into an array because AddRequestForTroops takes one.
          AddRequestForTroops(source, commander, rewardDataTroops.Troops.ToArray(), adventureFacade, list);
          break;
        case RuntimeRewardType.Resource:
        case RuntimeRewardType.RandomExoticResource:
          var rewardDataResource = (RuntimeRewardResource) rewardContainer.RewardData;
          // Grants the upper bound of the range to the recipient's team, so the recipient can be a
          // commander or a team.
          list.Add(new AddResourceCommand.Request(GetTeamIdFromRecipient(rewardRecipient), rewardDataResource.Type, rewardDataResource.AmountMinMax.max, ResourceOrigin.PickUp));
          break;
        case RuntimeRewardType.RandomTroopInFaction:
          if (rewardRecipient is not ICommanderState commanderRecip) {
            throw new InvalidOperationException("(RandomTroopInFaction) Cannot reward troop to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataRandomTroopInFaction = (RuntimeRewardRandomTroopInFaction) rewardContainer.RewardData;
          // The random troop is built in the commander's team faction, with its cost drawn anew
          // from CostMinMax.
          var troop = armyFactory.CreateTroop(rewardDataRandomTroopInFaction.CostMinMax.GetRandomValue(), rewardDataRandomTroopInFaction.TierMinMax, commanderRecip.TeamFactionIndex,
            rewardDataRandomTroopInFaction.UpgradeType);

          AddRequestForTroops(source, rewardRecipient as ICommanderState, new[] {troop}, adventureFacade, list);

          break;
        case RuntimeRewardType.Bacteria:
          var rewardDataBacteria = (RuntimeRewardBacteria) rewardContainer.RewardData;
          // Bacteria rewards accept any IBacteriaOwner. The recipient's runtime type is sent with
          // its id, and non-commanders contribute a spell damage percent of 0.
          var recipientCommander = rewardRecipient as ICommanderState;
          list.Add(new AddAdventureBacteriaCommand.Request(rewardRecipient.Id, rewardRecipient.GetType(), rewardDataBacteria.Type,
            rewardDataBacteria.GetDuration(), new BacteriaCasterInformation {
              ScalingLevel = rewardRecipient.Level, SpellDamagePowerPercent = recipientCommander != null ? recipientCommander.Stats.SpellDamagePowerPercent.GetValue() : 0
            }));
          break;
        case RuntimeRewardType.Experience:
          var rewardDataExperience = (RuntimeRewardExperience) rewardContainer.RewardData;
          // Sends the raw experience amount; no multiplier is applied in this request.
          list.Add(new AddCommanderXPCommand.Request(rewardRecipient.Id, rewardDataExperience.Experience, AddCommanderXPType.Default, XpSource.Other, true));
          break;
        case RuntimeRewardType.Artifact: {
          if (rewardRecipient is not ICommanderState commanderOwner) {
            throw new InvalidOperationException("(Artifact) Cannot reward artifact to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataArtifact = (RuntimeRewardArtifact) rewardContainer.RewardData;

          list.Add(new CreateArtifactCommand.Request(rewardDataArtifact.Artifact, commanderOwner.Id));

          break;
        }
        case RuntimeRewardType.RandomArtifact: {
          if (rewardRecipient is not ICommanderState commanderOwner) {
            throw new InvalidOperationException("(RandomArtifact) Cannot reward artifact to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataRandomArtifact = (RuntimeRewardRandomArtifact) rewardContainer.RewardData;

          // The random artifact is drawn with the seed stored in the payload, the same arguments
          // the display code uses.
          var artifactTypes = artifactLookup.GetRandom(rewardDataRandomArtifact.RandomSeed, rewardDataRandomArtifact.Tier, rewardDataRandomArtifact.Category);

          list.Add(new CreateArtifactCommand.Request(artifactTypes, commanderOwner.Id));
          break;
        }
        case RuntimeRewardType.Level: {
          if (rewardRecipient is not ICommanderState commanderOwner) {
            throw new InvalidOperationException("(Level) Cannot reward levels to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataLevel = (RuntimeRewardLevel) rewardContainer.RewardData;

          // Despite its name, xpWanted is a target level, and the request adds the experience
          // needed to reach it. A level 4 commander gaining 2 levels targets level 6; if level 6
          // needs 6000 experience and the commander has 4500, 1500 is added.
          var xpWanted = commanderOwner.Level + rewardDataLevel.LevelsToAdd;
          var xpExpected = CommanderLevelUtility.GetExperienceForLevel(xpWanted);
          var xpToAdd = xpExpected - commanderOwner.Stats.Experience;

          list.Add(new AddCommanderXPCommand.Request(rewardRecipient.Id, xpToAdd, rewardDataLevel.Type, XpSource.Other, true));
          break;
        }
        case RuntimeRewardType.StoryObjective:
          // Story objective payloads are trigger data rather than a reward class, and they go to
          // the recipient's team.
          var storyObjectiveData = (StoryObjectiveTriggerData) rewardContainer.RewardData;
          var request = StoryObjectiveCommand.Request.CreateFromTriggerData(GetTeamIdFromRecipient(rewardRecipient), storyObjectiveData);
          list.Add(request);
          break;
        case RuntimeRewardType.Skill: {
          if (rewardRecipient is not ICommanderState commanderState) {
            throw new InvalidOperationException("(Skill) Cannot reward a skill to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataSkill = (RuntimeRewardSkill) rewardContainer.RewardData;

          // The level is the current level plus the reward's Level, capped at the skill's maximum
          // by the helper.
          var level = GetNextSkillLevelForCommander(commanderState, rewardDataSkill.Skill, skillLookup, rewardDataSkill.Level);

          if (level <= skillLookup.GetMaxLevel(rewardDataSkill.Skill)) {
            list.Add(new AddSkillCommand.Request(rewardRecipient.Id, new SkillReference(rewardDataSkill.Skill, level), true));
          }

          break;
        }
        case RuntimeRewardType.RandomSkill: {
          if (rewardRecipient is not ICommanderState commanderState) {
            throw new InvalidOperationException("(RandomSkill) Cannot reward a skill to recipient that is not a commander! (" + errorIdentifier + ")");
          }

          var rewardDataSkill = (RuntimeRewardRandomSkill) rewardContainer.RewardData;

          var reference = skillLookup.GetRandom(rewardDataSkill.RandomSeed, rewardDataSkill.Variant);
          // Random skills advance by the default single point.
          var level = GetNextSkillLevelForCommander(commanderState, reference.Skill, skillLookup);

          if (level <= skillLookup.GetMaxLevel(reference.Skill)) {
            list.Add(new AddSkillCommand.Request(rewardRecipient.Id, new SkillReference(reference.Skill, level), true));
          }

          break;
        }
        default:
          // A reward type without a case fails here, tagged with errorIdentifier.
          throw new NotImplementedException($"Missing implementation for reward type of {rewardContainer.RewardType} ({errorIdentifier})");
      }

      return list;
    }

    /// <summary>
    /// Adds pointsToAdd to the commander's current level of the skill and caps the sum at its
    /// maximum: current 2 plus 1 with maximum 3 gives 3, and current 3 still gives 3.
    /// </summary>
    public static int GetNextSkillLevelForCommander(ICommanderState commanderState, SkillTypes skill, ISkillLookup skillLookup, int pointsToAdd = 1) {
      return UnityEngine.Mathf.Min(commanderState.GetLevelOfSkill(skill) + pointsToAdd, skillLookup.GetMaxLevel(skill));
    }

    /// <summary>
    /// Commanders map to their TeamId and teams to their own Id. Any other owner throws, so
    /// resource and story objective rewards fail for such recipients.
    /// </summary>
    private static int GetTeamIdFromRecipient(IBacteriaOwner owner) {
      switch (owner) {
        case ICommanderState cs:
          return cs.TeamId;
        case ITeamState ts:
          return ts.Id;
        default:
          throw new InvalidOperationException("Cannot get a team id from bacteria owner:" + owner);
      }
    }

    /// <summary>
    /// Trigger and random event rewards become one join offer for all troops at once; any other
    /// source writes the troops straight into the commander's army.
    /// </summary>
    private static void AddRequestForTroops(RewardSource source, ICommanderState commander, TroopReference[] troops, ICommonAdventureFacade adventureFacade, List<ICommandRequest> list) {
      if (source == RewardSource.Trigger || source == RewardSource.RandomEvent) {
        list.Add(new OfferTroopsToJoinCommand.Request() {
          commanderId = commander.Id,
          joinType = Adventure.FightOrFlight.HostileJoinType.Reward,
          troopsToOffer = troops
        });
      }
      else {
        // The lookup supplies EmptySlotsToFill, each a troop reference with a desired size, and
        // TroopsWithRoom, each an existing troop with a size to add.
        var lookup = adventureFacade.GetShallowTroopInventory(commander.Id, TroopParentType.Commander, troops);

        // notEmpty is true when any offered troop equals the reference of a stack listed in
        // TroopsWithRoom, which lets merges proceed even when HasRoom is false.
        var notEmpty = troops.Any(troop => lookup.TroopsWithRoom.Any(tuple => tuple.troopState.Reference.Equals(troop)));
        if (lookup.HasRoom || notEmpty) {
          // Free formation indices are queued from the commander's current troops, and each empty
          // slot dequeues one. EmptySlotsToFill must not outnumber them, or Dequeue throws
          // InvalidOperationException.
          var availableFormations = new Queue<int>(BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(adventureFacade.Troops.GetForCommander(commander.Id))));
          foreach (var troopReferenceAndDesiredSize in lookup.EmptySlotsToFill) {
            var troopReference = troopReferenceAndDesiredSize.troopReference;
            var sizeForNewTroop = troopReferenceAndDesiredSize.desiredSize;
            // Each new stack takes the next formation index still free in the commander's troops.
            list.Add(new AddTroopCommand.Request(commander, troopReference.FactionIndex, troopReference.UnitIndex, sizeForNewTroop, troopReference.UpgradeType, availableFormations.Dequeue()));
          }

          // Existing stacks grow by the size given in the lookup.
          foreach (var troopAndDesiredSize in lookup.TroopsWithRoom) {
            var troop = troopAndDesiredSize.troopState;
            var sizeToIncrease = troopAndDesiredSize.desiredSize;

            list.Add(new IncreaseTroopSizeCommand.Request(troop.Id, sizeToIncrease));
          }
        }
        else {
          // Nothing is added in this branch, so the caller receives the list without troop
          // requests and only the log records the failure.
          Debug.LogError("Failed to add troops to commander! + id:" + commander.Id + ". No slots left!");
        }
      }
    }
  }
}
