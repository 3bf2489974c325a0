/*
 * Static helpers run after a battle to settle ownership of the fought-over map entity, loot and
 * commander experience. GetPostBattleClaimRequests turns the winner's situation into commands: a
 * siege reclaim, a direct claim, or marking the entity broken. GetPostBattleActions, with
 * GetActionsForCategory, lists the claim actions to offer instead, such as occupy, raze, convert
 * or break. GetMapEntityWalkoverResult builds a full battle result for a capture with no fight,
 * CalculateBattleLoot gathers the loser's equipped artifacts, and CalculateGainedXp builds
 * per-troop results from battle statistics before passing them to BattleCalculator and then
 * CommanderLevelUtility. A mapEntityId of -1 means there is no map entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Statistics;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public static class FinalizeBattleUtility
    {
        public static void GetPostBattleClaimRequests(ICommonAdventureFacade adventureFacade, int mapEntityId, ICommanderState winningCommander, out List<ICommandRequest> requests, out List<ICommandResponse> responses)
        {
            requests = new List<ICommandRequest>();
            responses = new List<ICommandResponse>();

            // With no map entity both lists are returned empty.
            if (mapEntityId == -1)
                return;

            var mapEntity = adventureFacade.MapEntities.Get(mapEntityId);

            // When the entity itself has no claimable component, the component is taken from its
            // parent entity.
            var claimableComponent = mapEntity.GetComponent<IClaimableComponent>() ?? 
                                     adventureFacade.MapEntities.GetParentEntity(mapEntity).GetComponent<IClaimableComponent>();

            // The original owner taking the entity back is checked before the category test, so a
            // town or settlement is reclaimed here rather than skipped.
            if (claimableComponent.OriginalOwnerTeamId == winningCommander.TeamId)
            {
                requests.Add(new SiegeReclaimCommand.Request(winningCommander.Id, mapEntityId));
                return;
            }
            
            // Towns and settlements taken by anyone else get no request here; their choices are
            // listed by GetPostBattleActions.
            if (mapEntity.Category == MapEntityCategory.Town || mapEntity.Category == MapEntityCategory.Settlement)
                return;

            if (claimableComponent.AllowChangesDuringGamePlay)
            {
                requests.Add(new ClaimMapEntityCommand.Request(winningCommander.Id, mapEntityId, ClaimMapEntityAction.Claim));
                return;
            }

            // For entities that do not allow changes, Nothing adds no request, Break adds a
            // request to mark the entity broken, and any other mode throws.
            switch (claimableComponent.NoChangeClaimMode)
            {
                case NoChangeClaimMode.Nothing:
                    break;
                case NoChangeClaimMode.Break:
                    requests.Add(new MapEntityIsBrokenCommand.Request { MapEntityId = mapEntityId, IsBroken = true });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static ICommandResponse GetMapEntityWalkoverResult(ICommonAdventureFacade adventureFacade, int mapEntityId, 
                                                                int winningCommanderId, int losingTeamId, Vector2Int mapEntityPosition, 
                                                                bool wasSiegeBattle, bool wasReplay)
        {
            // The winner is recorded as the attacker with Victory and the loser as the defender
            // with Walkover. A losingTeamId of -1 is replaced by the neutral team's id.
            var stats = new BattleStatistics(0, wasSiegeBattle, BattleMode.Adventure, new BattleTeamStatistics(), new BattleTeamStatistics(),
                                             ThreatLevelPayload.none, false, wasReplay);

            var commander = adventureFacade.Commanders.Get(winningCommanderId);
            
            ((BattleTeamStatistics)stats.Attacker).Outcome = BattleOutcome.Victory;
            ((BattleTeamStatistics)stats.Attacker).TeamId = commander.TeamId;
            stats.Attacker.Commander.Id = commander.Id;
            
            ((BattleTeamStatistics)stats.Defender).Outcome = BattleOutcome.Walkover;
            ((BattleTeamStatistics)stats.Defender).TeamId = losingTeamId != -1 ? losingTeamId : adventureFacade.Teams.GetNeutralTeam().Id;
            
            // Passing true for winByWalkover lets GetActionsForCategory leave out Occupy when a
            // neutral town is taken without a fight.
            List<ClaimMapEntityAction> postBattleActions = GetPostBattleActions(adventureFacade, mapEntityId, commander, out bool mapEntityWasReclaimed, true);

            return new BattleResultCommand.Response(new BattleResult(mapEntityPosition, stats, new BattleLoot(), false,
                                                                     null, null, null, null, mapEntityId, mapEntityWasReclaimed,
                                                                     postBattleActions.ToArray()));
        }

        public static BattleLoot CalculateBattleLoot(ICommonAdventureFacade adventureFacade, ICommanderState losingCommander)
        {
            var result = new BattleLoot();

            var artifacts = adventureFacade.Artifacts.GetForOwner(losingCommander.Id);

            var artifactTypes = new List<ArtifactTypes>();

            foreach (var artifact in artifacts)
            {
                // Only equipped artifacts become loot; unequipped ones owned by the losing
                // commander are left out.
                if (!artifact.IsEquipped)
                    continue;
                artifactTypes.Add(artifact.Type);
            }

            result.Artifacts = artifactTypes.ToArray();

            return result;
        }

        public static int CalculateGainedXp(ICommanderState receivingCommander, IBattleStatisticsManager statisticsManager,
                                            ICommonBattleFacade battleFacade, IGameConfig config, IAiAdventureDifficultySettings aiAdventureDifficultySettings,
                                            ICommonTeamFacade teamFacade, IFactionLookup factionLookup)
        {
            var allTroopStatistics = new List<IBattleTroopStatistics>();
            // Either side's troop list may be null and is then skipped, so the combined list can
            // be empty.
            if (statisticsManager.Get().Attacker.Troops != null)
                allTroopStatistics.AddRange(statisticsManager.Get().Attacker.Troops);
            var defenderStats = statisticsManager.Get().Defender.Troops;
            if (defenderStats != null)
                allTroopStatistics.AddRange(defenderStats);
            
            var troopResults = battleFacade.Troops.All.Select(troopState =>
            {
                var kills = 0;
                // Troops with no matching statistics count as zero kills. The kills used are those
                // recorded under this troop's DamageTaken. SingleOrDefault throws if two
                // statistics entries share a troop id.
                var troopStatistics = allTroopStatistics.SingleOrDefault(x => x.Id == troopState.Id);
                if (troopStatistics != null)
                    kills = troopStatistics.DamageTaken.Kills;

                // Select is lazy, so these results are only built when BattleCalculator enumerates
                // troopResults.
                return new BattleCalculator.TroopResult
                {
                    TeamId = troopState.TeamId,
                    IsAlive = troopState.GetIsAlive(),
                    Kills = kills,
                    MaxHealth = troopState.Stats.MaxHealth.OriginalValue,
                    GoldValueForOneUnit = factionLookup.GetBaseTroopCost(troopState.Reference, 1).GetNormalizedValue()
                };
            });

            return CalculateGainedXp(receivingCommander, battleFacade.Commanders.All.ToArray(), troopResults, config,
                                     teamFacade, aiAdventureDifficultySettings);
        }
        
        public static int CalculateGainedXp(ICommanderState receivingCommander, ICommanderState[] participatingCommanders, 
                                            IEnumerable<BattleCalculator.TroopResult> troopResults, IGameConfig config, ICommonTeamFacade teamFacade, 
                                            IAiAdventureDifficultySettings aiAdventureDifficultySettings)
        {
            // The values 500 and 0.1f are the fallbacks passed to the config lookup for experience
            // from killing commanders and the multiplier on troop kills.
            var xp = BattleCalculator.CalculateExperience(
                receivingCommander, participatingCommanders, troopResults,
                config.GetValue("wielders.experienceFromKillingWielders", 500),
                config.GetValue("wielders.experienceMultiplierFromKillingTroops", 0.1f));

            // The raw experience is passed through CommanderLevelUtility, which returns the amount
            // that is actually granted.
            return CommanderLevelUtility.LimitXpGainPossible(xp, receivingCommander, teamFacade, aiAdventureDifficultySettings);
        }
        
        public static List<ClaimMapEntityAction> GetPostBattleActions(ICommonAdventureFacade adventureFacade, int mapEntityId,
                                                                      ICommanderState winningCommander, out bool mapEntityWasReclaimed,
                                                                      bool winByWalkover)
        {
            // The out flag stays false unless the winner belongs to the entity's original owner
            // team.
            mapEntityWasReclaimed = false;
            var actions = new List<ClaimMapEntityAction>();

            if (mapEntityId != -1)
            {
                var mapEntity = adventureFacade.MapEntities.Get(mapEntityId);
                if (mapEntity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
                {
                    // A reclaim returns an empty action list with the flag set, so no occupy, raze
                    // or convert choice is offered.
                    if (winningCommander.TeamId == claimableComponent.OriginalOwnerTeamId)
                    {
                        mapEntityWasReclaimed = true;
                        return actions;
                    }

                    var teamId = adventureFacade.MapEntities.GetOwningTeamId(mapEntityId);

                    // An owning team id of -1 is treated the same as an owning team that is
                    // neutral.
                    var owningTeamIsNeutral = teamId == -1 || adventureFacade.Teams.Get(teamId).GetIsNeutral();

                    GetActionsForCategory(mapEntity.Category, actions, winByWalkover, owningTeamIsNeutral);

                    // Entities that allow changes keep the full category list; only those that do
                    // not allow changes fall through to NoChangeClaimMode.
                    if (claimableComponent.AllowChangesDuringGamePlay)
                        return actions;

                    // Nothing leaves the list empty, Break replaces it with Break alone, and any
                    // other mode throws.
                    switch (claimableComponent.NoChangeClaimMode)
                    {
                        case NoChangeClaimMode.Nothing:
                            actions.Clear();
                            break;
                        case NoChangeClaimMode.Break:
                            actions.Clear();
                            actions.Add(ClaimMapEntityAction.Break);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return actions;
        }

        /// <summary>
        /// Appends choices without clearing the list. For example, a town won in battle gives
        /// Occupy, Raze, Convert; a neutral town won by walkover gives Raze, Convert; a settlement
        /// gives Raze, Convert; any other category adds nothing.
        /// </summary>
        public static void GetActionsForCategory(MapEntityCategory mapEntityCategory, List<ClaimMapEntityAction> listToFill, bool winByWalkover = false, bool owningTeamIsNeutral = false)
        {
            switch (mapEntityCategory)
            {
                case MapEntityCategory.Town:
                    if (!winByWalkover || !owningTeamIsNeutral)
                        listToFill.Add(ClaimMapEntityAction.Occupy);
                    listToFill.Add(ClaimMapEntityAction.Raze);
                    listToFill.Add(ClaimMapEntityAction.Convert);
                    break;
                case MapEntityCategory.Settlement:
                    listToFill.Add(ClaimMapEntityAction.Raze);
                    listToFill.Add(ClaimMapEntityAction.Convert);
                    break;
            }
        }
    }
}
