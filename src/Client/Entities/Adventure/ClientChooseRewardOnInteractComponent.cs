/*
 * Handles the client side of a map entity that offers a choice of one reward and one penalty.
 * Interact builds the reward and penalty lists from a seed made from the interactor, its team and
 * the configured seed type, then shows them in a world menu. When the player picks, it sends the
 * chosen indices as a ChooseRewardOnInteractResult. ServerChooseRewardOnInteractComponent rebuilds
 * both lists from the same seed inputs and resolves those indices against them, so both sides must
 * produce the same lists. The two details methods build tooltips for an entity before and after it
 * has been visited.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Client.Entities.Adventure
{
    public class
        ClientChooseRewardOnInteractComponent : CommonChooseRewardOnInteractComponent,
            IClientMapEntityComponent
    {
        [Inject]
        private IMenuSystemManager _menuSystemManager;

        [Inject]
        private IJsonSerializer _jsonSerializer;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        [Inject]
        private IArmyFactory _armyFactory;

        [Inject]
        private IBacteriaLookup _bacteriaLookup;

        [Inject]
        private IArtifactLookup _artifactLookup;

        [Inject]
        private ISkillLookup _skillLookup;

        [Inject]
        private IClientAdventureFacade _adventureFacade;
        
        [Inject]
        private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
  
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            // Precondition: interactorId must resolve to a commander, because its TeamId and
            // faction are read here without a null check.
            var commander = AdventureFacade.Commanders.Get(interactorId);
            // This seed must equal the one HandleInteractResult computes on the server, since the
            // indices the menu returns are looked up in lists regenerated from it.
            var seed = RandomSeed(interactorId, commander.TeamId, OverridableData.RandomSeedType);

            var rewards = RuntimeRewardUtilities.GetRewardData(
                Reward,
                seed,
                commander.TeamId,
                _aiAdventureDifficultySettings);

            // Penalties use the same seed but, unlike rewards, take no team or difficulty
            // settings.
            var penalties = RuntimePenaltyUtilities.GetPenaltyData(Penalty, seed);


            var header = _localizationHandler.GetText(HeaderLocalizationKey);
            // When the static data asks for faction-specific text, "/" plus the commander's base
            // faction name key is appended, so key "X" becomes "X/" followed by that faction key;
            // otherwise the key is used unchanged.
            var faction = StaticData.FactionSpecificLocalization ? "/" +FactionLookup.GetBaseFactionNameKey(commander.TeamFactionIndex) : string.Empty;
            var info = _localizationHandler.GetText(LocalizationKey + faction);
            
            // The callback receives a pair of indices: Item1 indexes rewards and Item2 indexes
            // penalties, with -1 meaning nothing was picked from that list.
            _menuSystemManager.AdventureMenusystem.ShowWorldMenu(
                Entity.Id,
                commander.Id,
                header,
                info,
                rewards,
                penalties,
                SoundKey).Wait(result =>
            {
                // Nothing is sent when both indices are -1.
                if (result.Item1 != -1 || result.Item2 != -1)
                {
                    // Each chosen index goes into a one-element array; the server only reads the
                    // first entry anyway.
                    var interactionResult = new ChooseRewardOnInteractResult();
                    if (result.Item1 != -1)
                        interactionResult.ChosenRewards = new List<int> {result.Item1}.ToArray();
                    if (result.Item2 != -1)
                        interactionResult.ChosenPenalties = new List<int> {result.Item2}.ToArray();

                    SendInteractionResult(interactorId, interactionPoint, interactionResult);
                }
            });
            base.Interact(interactorId, interactionPoint);
        }

        /// <summary>
        /// Builds the visited tooltip: a "choose one" line, one localized line per reward and per
        /// penalty, and whether the latest visitor's team is outside a partnership with the viewing
        /// team.
        /// </summary>
        public override IDetails GetDidVisitDetails(int interactorId)
        {
            // If the interactor resolves to no commander, the first current team is used instead,
            // or 0 when there are no teams, so a seed can still be derived; for example, with
            // current teams 3 and 5 the team is 3.
            var teamId = AdventureFacade.Commanders.Get(interactorId)?.TeamId ?? -1;
            if (teamId == -1)
                teamId = AdventureFacade.Teams.CurrentTeams.FirstOrDefault()?.Id ?? 0;

            var seed = RandomSeed(interactorId, teamId, OverridableData.RandomSeedType);
            var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, seed, teamId, _aiAdventureDifficultySettings);
            // The seed is recomputed here with the same arguments that produced seed on the line
            // above.
            var penaltyData = RuntimePenaltyUtilities.GetPenaltyData(Penalty, RandomSeed(interactorId,teamId, OverridableData.RandomSeedType));
            
            var informationLines = new List<string>
            {
                _localizationHandler.GetText("Adventure/Tooltips/DidVisit/ChooseOne")
            };
            
            foreach (var rewardDataContainer in rewardData)
            {
                informationLines.Add(rewardDataContainer.GetLocalized(
                    AdventureFacade.Commanders.Get(interactorId), 
                    _jsonSerializer, 
                    _localizationHandler, 
                    FactionLookup, 
                    _armyFactory,
                    _bacteriaLookup,
                    _artifactLookup,
                    _skillLookup,
                    _adventureFacade));
            }

            foreach (var penaltyDataContainer in penaltyData)
            {
                informationLines.Add(penaltyDataContainer.GetLocalized(
                    _localizationHandler,
                    FactionLookup, 
                    _adventureFacade));
            }

            var lastVisitWasEnemy = false;
            // A value of -1 means there is no recorded interactor, and then lastVisitWasEnemy
            // stays false.
            var lastInteractorId = InteractionStatsExtensions.LatestInteractorId(Entity.InteractionStats);
            if (lastInteractorId != -1)
            {
                // If the last interactor no longer resolves to a commander, team -1 is passed to
                // the partnership check.
                var lastInteractingTeam = AdventureFacade.Commanders.Get(lastInteractorId)?.TeamId ?? -1;
                lastVisitWasEnemy = !AdventureFacade.Teams.IsInPartnership(teamId, lastInteractingTeam);
            } 
            
            
            return new MapEntityDidVisitDetails
            {
                NameKey = HeaderLocalizationKey,
                InformationLines = informationLines,
                LastVisitWasEnemy = lastVisitWasEnemy
            };
        }

        /// <summary>
        /// Builds the unvisited tooltip, choosing a hint category from the type of the first reward
        /// only.
        /// </summary>
        public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            var teamId = AdventureFacade.Commanders.Get(payload.InteractorId)?.TeamId ?? -1;
            if (teamId == -1)
                teamId = AdventureFacade.Teams.CurrentTeams.FirstOrDefault()?.Id ?? 0;
            
            var hint = MapEntityPreVisitDetails.PreVisitHint.None;

            var rewardData = RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(payload.InteractorId,teamId, OverridableData.RandomSeedType), teamId, _aiAdventureDifficultySettings);

            
            //?we only set the hint depending on the first reward we list, it would feel weird if the hint says "Riches", but the first thing we see is SU
            if (rewardData.Count > 0)
            {
                // For example, a first reward of type Artifact gives SourceOfPower even if later
                // rewards are resources; any type not listed leaves the hint as None.
                switch (rewardData.First().RewardType)
                {
                    case RuntimeRewardType.Resource:
                    case RuntimeRewardType.RandomExoticResource:
                        hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfRiches;
                        break;
                    case RuntimeRewardType.Troops:
                    case RuntimeRewardType.RandomTroopInFaction:
                    case RuntimeRewardType.Bacteria:
                    case RuntimeRewardType.Artifact:
                    case RuntimeRewardType.RandomArtifact:
                        hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
                        break;
                    case RuntimeRewardType.Experience:
                    case RuntimeRewardType.Level:
                    case RuntimeRewardType.Skill:
                    case RuntimeRewardType.RandomSkill:
                        hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfKnowledge;
                        break;
                }
            }                
           
            
                
                
            // The guard and visibility flags come straight from the payload, and the interaction
            // type is always Visit.
            return new MapEntityPreVisitDetails()
            {
                NameKey = HeaderLocalizationKey,
                Hint = hint,
                IsGuarded = payload.IsGuarded,
                ShowInteraction = payload.ShowInteraction,
                InteractionType = AdventureInteractionType.Visit
            }; 
        }
    }
}
