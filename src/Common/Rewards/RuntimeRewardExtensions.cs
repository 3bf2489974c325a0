/*
 * Turns one reward container into a localized line of text for display, without applying the
 * reward. GetLocalized switches on RewardType, casts RewardData to that type's payload class and
 * fills a localization template with icons and bold numbers. Reward kinds that need a commander
 * return a plain error string for other recipients instead of throwing. Skill and random cases
 * follow the same arithmetic that RuntimeRewardUtilities uses when granting. Copy clones a reward
 * through a JSON round trip.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Rewards {
  public static class RuntimeRewardExtensions {
    public static string GetLocalized(this RuntimeRewardDataContainer container, IBacteriaOwner rewardRecipient, IJsonSerializer jsonSerializer, ILocalizationHandler localizationHandler, IFactionLookup factionLookup, IArmyFactory armyFactory,
      IBacteriaLookup bacteriaLookup, IArtifactLookup artifactLookup, ISkillLookup skillLookup, ICommonAdventureFacade adventureFacade = null) {
      // Reward types with no case below keep this placeholder, so the result is never empty for
      // them.
      var description = "NOT LOCALIZED:" + container.RewardType;
      switch (container.RewardType) {
        case RuntimeRewardType.Troops:
          description = string.Empty;
          var troopRewards = (RuntimeRewardTroops) container.RewardData;
          // Builds one line per troop stack, with the unit name pluralized by stack size. A
          // newline goes between stacks but not after the last, so two stacks give exactly two
          // lines.
          for (var i = 0; i < troopRewards.Troops.Count; ++i) {
            var isLastElement = i == troopRewards.Troops.Count - 1;

            var troop = troopRewards.Troops[i];
            var unitName = localizationHandler.GetPluralText(factionLookup.GetUnit(troop).NameKey, troop.Size, localizationHandler);
            description += localizationHandler.GetText("MapEntities/Generic/Reward/Troop", UITextMeshExtensions.AppendTroopIcon(""), troop.Size.ToString(), unitName);
            if (!isLastElement) {
              description += "\n";
            }
          }

          break;
        case RuntimeRewardType.Resource:
        case RuntimeRewardType.RandomExoticResource: {
          var resourceData = (RuntimeRewardResource) container.RewardData;
          // Only the upper bound of the range is shown as the amount.
          var resource = new Resource(resourceData.Type, resourceData.AmountMinMax.max);

          var text = string.Empty;
          var icon = UITextMeshIconUtilities.AppendResourceSprite(text, resource.Type);
          // A bold plus sign is prefixed only for positive amounts; zero or negative amounts get
          // no sign.
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Resource", icon, resource.Amount > 0 ? "+".Bold() : "",
            resource.Amount.ToString().Bold(), localizationHandler.GetPluralText(resource.GetLocalizationKey(), resource.Amount));
          break;
        }
        case RuntimeRewardType.RandomTroopInFaction: {
          // Returning a message here, rather than throwing, keeps description code from failing
          // for a team or other non-commander recipient.
          if (rewardRecipient is not ICommanderState commander) {
            return "Cannot reward troop to recipient that is not a commander:" + rewardRecipient;
          }

          var rewardDataRandomTroopInFaction = (RuntimeRewardRandomTroopInFaction) container.RewardData;
          // Creates a fresh troop from a cost drawn out of CostMinMax in the commander's
          // definition faction, only to name its unit and size.
          var troop = armyFactory.CreateTroop(rewardDataRandomTroopInFaction.CostMinMax.GetRandomValue(), rewardDataRandomTroopInFaction.TierMinMax, commander.DefinitionFactionIndex,
            rewardDataRandomTroopInFaction.UpgradeType);
          var unitName = localizationHandler.GetPluralText(factionLookup.GetUnit(troop).NameKey, troop.Size, localizationHandler);

          var text = string.Empty;
          var icon = UITextMeshExtensions.AppendTroopIcon(text);
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Troop", icon, troop.Size.ToString().Bold(), unitName);
          break;
        }
        case RuntimeRewardType.Bacteria: {
          var rewardDataBacteria = (RuntimeRewardBacteria) container.RewardData;
          var durationString = rewardDataBacteria.GetDuration().GetLocalizedDuration(localizationHandler);
          var durationText = string.Empty;
          // Duration text is added only when the localized duration is non-empty; otherwise the
          // trailing newline is removed by the final TrimEnd.
          if (!string.IsNullOrEmpty(durationString)) {
            durationText = "Bacterias/Tooltip/Duration".Localize(localizationHandler, durationString);
          }

          // Caster information scales by the recipient's level and, for commanders only, their
          // spell damage percent; any other recipient uses 0.
          description = bacteriaLookup.GetDetails(rewardDataBacteria.Type, rewardDataBacteria.GetDuration().Type, rewardDataBacteria.GetDuration().Duration, new BacteriaCasterInformation() {
            ScalingLevel = rewardRecipient.Level,
            SpellDamagePowerPercent = (rewardRecipient as ICommanderState)?.Stats.SpellDamagePowerPercent.GetValue() ?? 0
          }).GetBacteriaDescription(localizationHandler) + "\n" + durationText;

          break;
        }
        case RuntimeRewardType.Experience: {
          if (rewardRecipient is not ICommanderState commander) {
            return "Cannot reward experience to recipient that is not a commander:" + rewardRecipient;
          }

          var rewardDataExperience = (RuntimeRewardExperience) container.RewardData;
          // Uses the facade's total multiplier when a facade is supplied, and the commander's own
          // calculated multiplier otherwise, then rounds: a multiplier of 1.25 on 100 experience
          // shows 125.
          var xpMultiplier = adventureFacade != null ? adventureFacade.Commanders.GetTotalXPMultiplier(commander) : commander.GetCalculatedXpMultiplier();
          var finalXP = (int) System.Math.Round(xpMultiplier * rewardDataExperience.Experience);
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Experience", UITextMeshExtensions.AppendExperienceSprite(""), finalXP.ToString().Bold());
          break;
        }
        case RuntimeRewardType.Artifact: {
          var rewardDataArtifact = (RuntimeRewardArtifact) container.RewardData;
          var artifact = rewardDataArtifact.Artifact;

          description = artifactLookup.GetLocalizedName(artifact);
          break;
        }
        case RuntimeRewardType.RandomArtifact: {
          var rewardDataRandomArtifact = (RuntimeRewardRandomArtifact) container.RewardData;

          // Draws with the same stored seed, tier and category that GetRequestForReward passes
          // when granting a random artifact.
          var artifact = artifactLookup.GetRandom(rewardDataRandomArtifact.RandomSeed, rewardDataRandomArtifact.Tier, rewardDataRandomArtifact.Category);

          description = artifactLookup.GetLocalizedName(artifact);
          break;
        }
        case RuntimeRewardType.Level: {
          var rewardDataLevel = (RuntimeRewardLevel) container.RewardData;
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Level", rewardDataLevel.LevelsToAdd.ToString().Bold());
          break;
        }
        // Story objectives produce no text, so the result is empty.
        case RuntimeRewardType.StoryObjective:
          description = string.Empty;
          break;
        case RuntimeRewardType.Skill: {
          if (rewardRecipient is not ICommanderState commander) {
            return "Cannot reward skill to recipient that is not a commander:" + rewardRecipient;
          }

          var rewardDataSkill = (RuntimeRewardSkill) container.RewardData;

          // An unknown skill type yields an error string before any level or name lookup.
          if (!skillLookup.Exists(rewardDataSkill.Skill)) {
            return "Tried to retrieve non existing SkillType: " + rewardDataSkill;
          }

          // The shown level is the commander's current level plus the reward's Level, capped at
          // the skill's maximum: current 1, reward 1, maximum 3 gives 2. The name key below is
          // built from the reward's Level.
          var level = RuntimeRewardUtilities.GetNextSkillLevelForCommander(commander, rewardDataSkill.Skill, skillLookup, rewardDataSkill.Level);

          var skillName = localizationHandler.GetText(new SkillReference(rewardDataSkill.Skill, rewardDataSkill.Level).GetLocalizationNameKey());
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Skill", (skillName, level));
          break;
        }
        case RuntimeRewardType.RandomSkill: {
          if (rewardRecipient is not ICommanderState commander) {
            return "Cannot reward skill to recipient that is not a commander:" + rewardRecipient;
          }

          var rewardDataSkill = (RuntimeRewardRandomSkill) container.RewardData;
          var reference = skillLookup.GetRandom(rewardDataSkill.RandomSeed, rewardDataSkill.Variant);
          // A random skill advances by one level, capped at the maximum, so a skill already at
          // maximum is shown at that maximum.
          var level = commander.GetLevelOfSkill(reference.Skill) + 1;
          level = UnityEngine.Mathf.Min(level, skillLookup.GetMaxLevel(reference.Skill));

          var skillName = localizationHandler.GetText(new SkillReference(reference.Skill, level).GetLocalizationNameKey());
          description = localizationHandler.GetText("MapEntities/Generic/Reward/Skill", (skillName, level));
          break;
        }
      }

      // Strips trailing newlines left by any case, such as a bacteria description followed by
      // empty duration text.
      description = description.TrimEnd('\n');

      return description;
    }

    /// <summary>
    /// Produces a separate RuntimeReward by serializing to JSON and back, so only fields
    /// JsonUtility serializes carry over.
    /// </summary>
    public static RuntimeReward Copy(this RuntimeReward penalty) {
      var json = UnityEngine.JsonUtility.ToJson(penalty);

      return UnityEngine.JsonUtility.FromJson<RuntimeReward>(json);
    }
  }
}
