/*
 * Applies per-difficulty AI restrictions on the adventure map to a given team, reading team,
 * commander, map entity and research state from injected facades. Most queries return the
 * unrestricted answer (true, int.MaxValue, 0 or an uncapped roll) unless the team is AI-controlled
 * and the matching feature is on. Several limits are measured against human players: commander
 * level follows the most experienced human commander, and commander purchases follow the largest
 * human commander count.
 */
#nullable enable
using System;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;
using ResearchTypes = SongsOfConquest.ResearchTypes;

namespace SongsOfConquest.Common.Ai
{
    public class AiAdventureDifficultySettings : AiDifficultySettings, IAiAdventureDifficultySettings
    {
        [Inject] private ICommonTeamFacade _teamFacade = null!;
        [Inject] private ICommonCommanderFacade _commanderFacade = null!;
        [Inject] private ICommonMapEntityFacade _mapEntityFacade = null!;
        [Inject] private IResearchLookup _researchLookup = null!;

        /// <summary>
        /// Result is the level of the most experienced non-empty human commander plus the
        /// difficulty's relative limit. For example, a top human commander at level 5 with a
        /// relative limit of 2 gives 7.
        /// </summary>
        public int GetCommanderLevelLimit(int teamId)
        {
            var team = _teamFacade.Get(teamId);
            if (team?.AiMode != AiMode.On)
            {
                return int.MaxValue;
            }

            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.wielderRelativeLevelLimit))
            {
                return int.MaxValue;
            }
            var relativeLimit = GetCommanderRelativeLevelLimit(team.AiDifficulty);
            if (relativeLimit == int.MaxValue)
            {
                return int.MaxValue;
            }

            var highestHumanExperience = 0;
            // Human team ids go into a set for the per-commander lookup; with no human team there
            // is nothing to measure against, so no limit applies.
            var humanCache = _teamFacade
                .All
                .Where(t => t.IsHumanPlayer())
                .Select(t => t.Id)
                .ToHashSet();

            if (humanCache.Count == 0)
            {
                return int.MaxValue;
            }
            foreach (var commander in _commanderFacade.All)
            {
                if (commander.Stats.Experience > highestHumanExperience && humanCache.Contains(commander.TeamId) &&
                    !commander.GetIsEmpty())
                {
                    highestHumanExperience = commander.Stats.Experience;
                }
            }

            // If every human commander is empty or has zero experience, the base is the level for
            // zero experience.
            return CommanderLevelUtility.GetLevelFromExperience(highestHumanExperience) + relativeLimit;
        }

        public bool CanBuildWalls(int teamId)
        {
            // The feature check comes before the team lookup here, so a switched-off feature
            // answers true for any team id.
            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.canBuildWalls))
            {
                return true;
            }
            var team = _teamFacade.Get(teamId);
            if (team?.AiMode != AiMode.On)
            {
                return true;
            }

            var setting = GetBuildWallsRestriction(team.AiDifficulty);
            switch (setting)
            {
                case CanBuildWallsType.never:
                    return false;
                case CanBuildWallsType.always:
                    return true;
                case CanBuildWallsType.notUntilHumanBuiltOne:
                    // Walls are allowed once any wall gate's parent entity has a claimable
                    // component whose original owner is human; the current owner is not checked.
                    foreach (var gate in _mapEntityFacade.GetAllWithinCategory(MapEntityCategory.TownWallGate))
                    {
                        if (_mapEntityFacade.GetParentEntity(gate)
                            .TryGetComponent<IClaimableComponent>(out var claimable)
                            && _teamFacade.Get(claimable.OriginalOwnerTeamId).IsHumanPlayer())
                        {
                            return true;
                        }
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(setting.ToString());
            }

            return false;
        }
        
        /// <summary>
        /// No feature check here; for AI teams the base class difficulty rule decides.
        /// </summary>
        public bool CanUpgradeTowers(int teamId)
        {
            var team = _teamFacade.Get(teamId);
            if (team?.AiMode != AiMode.On)
            {
                return true;
            }
            return base.CanUpgradeTowers(team.AiDifficulty);
        }

        public bool CanBuyCommander(int teamId)
        {
            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.buyWielderRestriction))
            {
                return true;
            }
            var team = _teamFacade.Get(teamId);
            if (team?.AiMode != AiMode.On)
            {
                return true;
            }

            // Compares the AI team's commander count with the largest count of any single human
            // team; with no human teams the maximum stays 0.
            var addedCommanders = _commanderFacade.GetForTeam(teamId).Length;
            var maximum = 0;
            
            foreach (var humanTeam in _teamFacade.All)
            {
                if (!humanTeam.IsHumanPlayer())
                {
                    continue;
                }

                var humanCommanders = _commanderFacade.GetForTeam(humanTeam.Id).Length;
                if (humanCommanders>maximum)
                {
                    maximum = humanCommanders;
                }
            }
            
            var restrictionSetting = GetBuyWielderRestriction(team.AiDifficulty);
            switch (restrictionSetting)
            {
                case BuyWielderRestrictionType.unrestricted:
                    return true;
                case BuyWielderRestrictionType.notMoreThanHuman:
                    // Example: if the largest human team has 2 commanders, an AI team with 2
                    // cannot buy here but can under notMoreThanHumanPlusOne, since 2 < 3.
                    return addedCommanders < maximum;
                case BuyWielderRestrictionType.notMoreThanHumanPlusOne:
                    return addedCommanders < maximum + 1;
                default:
                    throw new ArgumentOutOfRangeException(restrictionSetting.ToString());
            }
        }

        public bool CanBuyResearch(int teamId, ResearchTypes research)
        {
            return CanBuyResearch(_teamFacade.Get(teamId), research);
        }
        
        public bool CanBuyResearch(ITeamState team, ResearchTypes research)
        {
            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.buyResearchTierRestriction))
            {
                return true;
            }
            if (!team.IsAiPlayer())
            {
                return true;
            }

            // Local-scope research is not restricted; other research is allowed up to the
            // difficulty's maximum tier, inclusive.
            if (_researchLookup.GetDefinition(research).Scope == ResearchScope.Local)
            {
                return true;
            }

            var maxResearchTier = GetMaxResearchTierForDifficulty(team.AiDifficulty);
            return _researchLookup.GetTier(research) <= maxResearchTier;
        }

        public int GetCappedRandomValue(int interactingTeam, MinMax amountMinMax)
        {
            return GetCappedRandomValue(_teamFacade.Get(interactingTeam), amountMinMax);
        }
        
        /// <summary>
        /// Rolls within the range and, for AI teams with capping on, lowers the roll to the range
        /// average, so such teams never get an above-average result. With an average of 5, a roll
        /// of 7 becomes 5 and a roll of 3 stays 3, then it is rounded to the nearest int.
        /// </summary>
        public int GetCappedRandomValue(ITeamState team, MinMax amountMinMax)
        {
            var value = amountMinMax.GetRandomValue();
            
            if (team.IsAiPlayer() && IsFeatureTurnedOn(AiDifficultySettingFeature.cappedRandomValues) &&
                HasCappedRandomValues(team.AiDifficulty))
            {
                value = Mathf.Min(value, amountMinMax.average);
            }
            return Mathf.RoundToInt(value);
        }

        /// <summary>
        /// This and GetViewRadiusModifier use IsAiPlayer rather than AiMode and have no feature
        /// check.
        /// </summary>
        public int GetMovementModifier(int teamId)
        {
            var team = _teamFacade.Get(teamId);
            if (!team.IsAiPlayer())
            {
                return 0;
            }

            return base.GetMovementModifier(team.AiDifficulty);
        }

        public int GetViewRadiusModifier(int teamId)
        {
            var team = _teamFacade.Get(teamId);
            if (!team.IsAiPlayer())
            {
                return 0;
            }

            return base.GetViewRadiusModifier(team.AiDifficulty);
        }
    }
}
