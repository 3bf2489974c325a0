/*
 * Turns the outcome of a finished battle into adventure commands queued on a response builder.
 * FinalizeBattle pairs each troop result with its troop state from the facade and splits the pairs
 * by winning and losing team. It then runs fixed steps in order: post-battle triggers, claiming,
 * troop removal and resizing, winner upkeep, the loser's death, artifact loot, garrison cleanup,
 * experience, quickbar, necromancy, post-death triggers, wall eviction and queued post-battle
 * actions. Most steps only read state and queue requests, so the order of the calls decides the
 * order in which commands reach the builder.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Battle {
    /// <summary>
    /// Holds only injected lookups and services, so one instance can finalize any number of
    /// battles.
    /// </summary>
    public class BattleFinalizer : IBattleFinalizer {
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IWielderLookup _wielderLookup;
        private readonly IServerComponentTriggerController _triggerController;
        private readonly IGameConfig _gameConfig;
        private readonly IFactionLookup _factionLookup;
        private readonly IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
        private readonly IServerTeamManager _serverTeamManager;
        private readonly ILog _log;

        public BattleFinalizer(
            ICommonAdventureFacade adventureFacade,
            IWielderLookup wielderLookup,
            IServerComponentTriggerController triggerController,
            IGameConfig gameConfig,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            IFactionLookup factionLookup,
            IServerTeamManager serverTeamManager,
            ILog log) {
            _adventureFacade = adventureFacade;
            _wielderLookup = wielderLookup;
            _triggerController = triggerController;
            _gameConfig = gameConfig;
            _aiAdventureDifficultySettings = aiAdventureDifficultySettings;
            _factionLookup = factionLookup;
            _serverTeamManager = serverTeamManager;
            _log = log;
        }
        
        /// <summary>
        /// troopResults must cover troops of both teams. Results whose teamId matches neither
        /// commander's team are used only for experience.
        /// </summary>
        public void FinalizeBattle(
            IAbstractCommandResponseBuilder responseBuilder,
            ICommanderState attackingCommander,
            ICommanderState winningCommander,
            ICommanderState losingCommander,
            BattleFinalizerTroopResult[] troopResults, 
            PostBattleAction[] postBattleActions) {
            
            // The team passed here is the loser's when the attacker won, and the winner's when the
            // defender won. For example, if attacker 5 beats defender 8, the reset goes to
            // commander 8's team.
            ResetHumansFightForHostiles(attackingCommander.Id == winningCommander.Id ? losingCommander.TeamId : winningCommander.TeamId);
            
            // Every result is resolved once here so that later steps share the same troop states.
            var troopResultsWithStates = troopResults.Select(troopResult => (troopResult, _adventureFacade.Troops.Get(troopResult.id))).ToArray();
            var winnersTroopResults = troopResultsWithStates.Where(x => x.troopResult.teamId == winningCommander.TeamId).ToArray();
            var losersTroopResults = troopResultsWithStates.Where(x => x.troopResult.teamId == losingCommander.TeamId).ToArray();
            
            // Post-battle triggers run before any troop or commander is removed, while the loser
            // still exists in state.
            TryFireTriggers(winningCommander, losingCommander, CommanderTriggerType.PostBattle, TriggerExecutedCommand.TriggerSource.CommanderPostBattleTrigger, responseBuilder);
            TryClaim(winningCommander, losingCommander, responseBuilder);
            KillOrUpdateTroops(winningCommander, winnersTroopResults, losingCommander, responseBuilder);
            KillOrUpdateTroops(losingCommander, losersTroopResults, winningCommander, responseBuilder);
            // This runs after KillOrUpdateTroops, so the winner's surviving size test uses the
            // same newSize values just queued.
            UpdateWinningCommander(winningCommander, winnersTroopResults, responseBuilder);
            KillLosingCommander(losingCommander, responseBuilder);
            ExchangeArtifacts(winningCommander, losingCommander, responseBuilder);
            RemoveAllGarrisonTroops(responseBuilder);
            // Experience gets all pairs, not just one side, because both teams' kills and values
            // feed the calculation.
            CalculateExperience(winningCommander, losingCommander, troopResultsWithStates, responseBuilder);
            UpdateAdventureSpellQuickbar(winningCommander, responseBuilder);
            CalculateNecromancy(winningCommander, winnersTroopResults, responseBuilder);
            // Post-death triggers come after KillLosingCommander has queued the loser's death.
            TryFireTriggers(winningCommander, losingCommander, CommanderTriggerType.PostDeath, TriggerExecutedCommand.TriggerSource.CommanderPostDeathTrigger, responseBuilder);
            KickOutEnemiesBehindWalls(winningCommander, losingCommander, responseBuilder);
            TryPerformPostBattleActions(attackingCommander, winningCommander, postBattleActions, responseBuilder);
        }

        /// <summary>
        /// The out reason is logged whether or not the reset succeeded.
        /// </summary>
        private void ResetHumansFightForHostiles(int defendingTeamId) {
            HumansFightForHostilesUtility.TryResetHumanOpponent(_serverTeamManager, _adventureFacade.Teams.Get(defendingTeamId), out var _, out var reason);
            _log.Info(reason);
        }
        
        private void TryFireTriggers(
            ICommanderState winningCommander, 
            ICommanderState losingCommander, 
            CommanderTriggerType triggerType,
            TriggerExecutedCommand.TriggerSource triggerSource,
            IAbstractCommandResponseBuilder responseBuilder) {

            // Only enabled triggers of the requested type owned by the losing commander are
            // considered. Each one is checked against the winner.
            foreach (var trigger in losingCommander.Triggers.Where(x => x.State == CommanderTriggerState.Enabled && x.Type == triggerType)) {
                if (_triggerController.CanTriggerCommander(winningCommander, trigger).Success) {
                    // The seed is InstanceRandomSeed plus both commander ids. With seed 1000 and
                    // ids 4 and 9 this gives 1013, the same whichever of the two won.
                    _triggerController.GetTriggerCommandsForCommander(
                            trigger.Delay, winningCommander, losingCommander, triggerSource,
                            _adventureFacade.InstanceRandomSeed + losingCommander.Id + winningCommander.Id)
                        .AddToResponseBuilder(responseBuilder);
                }
            }
        }
        
        private void TryClaim(
            ICommanderState winningCommander,
            ICommanderState losingCommander,
            IAbstractCommandResponseBuilder responseBuilder) {

            // -1 stands in for "no defended entity" when the loser was not defending anything.
            var defendedEntityId = _adventureFacade.GetDefendedEntity(losingCommander.Id)?.Id ?? -1;
            FinalizeBattleUtility.GetPostBattleClaimRequests(_adventureFacade, defendedEntityId, winningCommander,
                out var claimRequests, out var claimResponses);
            foreach (var claimRequest in claimRequests) {
                responseBuilder.Add(claimRequest);
            }
            // Claim responses are added with RunNow, while the claim requests above use the
            // builder's default processing.
            foreach(var claimResponse in claimResponses) {
                responseBuilder.Add(claimResponse, ResponseProcessType.RunNow);
            }
        }
        
        /// <summary>
        /// Called once per side, with that side's pairs. Garrison troops are handled separately
        /// from troops the commander owns.
        /// </summary>
        private void KillOrUpdateTroops(ICommanderState commanderState, (BattleFinalizerTroopResult, ITroopState)[] troops, ICommanderState opponentCommanderState, IAbstractCommandResponseBuilder responseBuilder) {
            var wielderDefinition = _wielderLookup.Get(commanderState.Reference);

            var commanderTroops = troops.Where(x => x.Item2.ParentType != TroopParentType.Garrison).ToArray();
            var garrisonTroops = troops.Where(x => x.Item2.ParentType == TroopParentType.Garrison).ToArray();

            if (garrisonTroops.Length > 0) {
                // Only garrison troops that lost units are reported, each as a reference sized by
                // its killCount. The opponent is credited as the commander who caused them.
                var casualtyTroopRefs = garrisonTroops.Where(x => x.Item1.killCount > 0).Select(x => new TroopReference(x.Item2.Reference, x.Item1.killCount)).ToArray();
                if (casualtyTroopRefs.Length > 0) {
                    var entity = _adventureFacade.GetDefendedEntity(commanderState.Id);
                    responseBuilder.Add(new RegisterGarrisonCasualtiesCommand.Request(opponentCommanderState.Id, entity.Id, casualtyTroopRefs.MergeTroopRefs()));
                }
            }
            
            // A commander used as a fake has every one of its troops removed, whatever survived.
            if (wielderDefinition.Usage == CommanderUsageType.AsFake) {
                commanderTroops.ForEach(x => responseBuilder.Add(new RemoveTroopCommand.Request(x.Item1.id)));
            } else {
                // Troops reduced to zero are removed rather than resized.
                commanderTroops.Where(x => x.Item1.newSize == 0).ForEach(x => responseBuilder.Add(new RemoveTroopCommand.Request(x.Item1.id)));
            
                // Surviving troops get a negative size change equal to their killCount. A troop
                // with killCount 3 gets -3, and one with killCount 0 is dropped from the request.
                var troopsTuple = commanderTroops.Where(x => x.Item1.newSize > 0).Select(x => (x.Item1.id, -x.Item1.killCount)).Where(x => x.Item2 != 0).ToArray();
                if (troopsTuple.Length > 0) {
                    responseBuilder.Add(new IncreaseTroopSizeCommand.Request(troopsTuple.Select(x => x.id).ToArray(), troopsTuple.Select(x => x.Item2).ToArray()));
                }
            }
        }
        
        /// <summary>
        /// Temporary commanders are removed outright. Others are checked so they do not end up
        /// without commander troops.
        /// </summary>
        private void UpdateWinningCommander(ICommanderState commanderState, (BattleFinalizerTroopResult, ITroopState)[] troops, IAbstractCommandResponseBuilder responseBuilder) {
            var wielderDefinition = _wielderLookup.Get(commanderState.Reference);
            
            if (wielderDefinition.Usage.IsTemporary()) {
                responseBuilder.Add(new RemoveCommanderCommand.Request(commanderState.Id, true, true));
            } else {
                // Only troops parented to the commander count. Map entity or garrison survivors do
                // not satisfy this test.
                var hasCommanderTroops = troops.Where(x => x.Item2.ParentType == TroopParentType.Commander).Any(x => x.Item1.newSize > 0);
                if (!hasCommanderTroops) {
                    
                    // A commander stored in a building can take back troops from that building,
                    // but only if the building has troop storage and a surviving map entity troop.
                    if (commanderState.IsStoredInBuilding()) {
                        var hasMapEntityTroops = troops.Where(x => x.Item2.ParentType == TroopParentType.MapEntity).Any(x => x.Item1.newSize > 0);
                        var mapEntity = _adventureFacade.MapEntities.Get(commanderState.StoredBuildingId);
                        if (mapEntity.TryGetComponent(out ITroopStorageComponent _) && hasMapEntityTroops) {
                            responseBuilder.Add(new MassMergeAndMoveTroopsCommand.Request(
                                TroopParentType.MapEntity,
                                mapEntity.Id,
                                TroopParentType.Commander,
                                commanderState.Id,
                                false));
                            // Returning here skips the fallback AddTroopCommand below.
                            return;
                        }
                    }
                    
                    // The fallback troop comes from the commander's team faction index and is
                    // added with the Vanilla upgrade type.
                    responseBuilder.Add(new AddTroopCommand.Request(
                        commanderState.Id, 
                        TroopParentType.Commander, 
                        commanderState.TeamFactionIndex, 
                        0, 
                        1, 
                        TroopUpgradeType.Vanilla, 
                        0));
                }
            }
        }
        
        /// <summary>
        /// The kill is always queued. A commander whose usage is not playable is also removed
        /// entirely.
        /// </summary>
        private void KillLosingCommander(ICommanderState commanderState, IAbstractCommandResponseBuilder responseBuilder) {
            responseBuilder.Add(new KillCommanderCommand.Request(commanderState.Id));
            var wielderDefinition = _wielderLookup.Get(commanderState.Reference);
            if(wielderDefinition.Usage.IsPlayable() == false)
                responseBuilder.Add(new RemoveCommanderCommand.Request(commanderState.Id, true, true));
        }
        
        /// <summary>
        /// The loot is calculated from the loser. Each loot entry is an artifact type that is
        /// matched to an artifact the loser actually owns.
        /// </summary>
        private void ExchangeArtifacts(ICommanderState winningCommander, ICommanderState losingCommander, IAbstractCommandResponseBuilder responseBuilder) {
            var loot = FinalizeBattleUtility.CalculateBattleLoot(_adventureFacade, losingCommander);
            var artifacts = _adventureFacade.Artifacts.GetForOwner(losingCommander.Id).ToList();

            // A playable winner picks up the looted artifacts directly. Otherwise the loot is
            // dropped at the loser's position.
            if (_adventureFacade.Commanders.GetDefinition(winningCommander).Usage.IsPlayable()) {
                foreach (var artifactType in loot.Artifacts) {
                    // When a type is missing, an error is logged and that entry is skipped, so the
                    // rest of the loot is still transferred.
                    var artifactIndex = artifacts.FindIndex(x => x.Type == artifactType);
                    if (artifactIndex == -1) {
                        Debug.LogError($"Did not find an artifact to transfer from losing commander. Type:{artifactType}");
                        continue;
                    }
                    var artifact = artifacts[artifactIndex];
                    // Removing the matched artifact means that two loot entries of the same type
                    // pick up two distinct artifacts.
                    artifacts.RemoveAt(artifactIndex);
                    responseBuilder.Add(new PickupArtifactCommand.Request(artifact.Id, winningCommander.Id));
                }
            } else if (loot.Artifacts.Length > 0) {
                // A single artifact is dropped as itself. Several artifacts are grouped into one
                // collection request.
                if (loot.Artifacts.Length == 1) {
                    var artifactIndex = artifacts.FindIndex(x => x.Type == loot.Artifacts[0]);
                    var artifact = artifacts[artifactIndex];
                    responseBuilder.Add(new DropArtifactOnGroundCommand.Request(artifact.Id, losingCommander.Position));
                } else {
                    var artifactIds = new List<int>();
                    foreach (var artifactType in loot.Artifacts) {
                        var artifactIndex = artifacts.FindIndex(x => x.Type == artifactType);
                        if (artifactIndex == -1) {
                            Debug.LogError($"Did not find an artifact from losing commander to put in backpack. Type:{artifactType}");
                            continue;
                        }
                        artifactIds.Add(artifacts[artifactIndex].Id);
                        // As in the pickup branch, removing each match keeps duplicate types from
                        // resolving to the same artifact id.
                        artifacts.RemoveAt(artifactIndex);
                    }
                
                    responseBuilder.Add(new DropArtifactCollectionCommand.Request(losingCommander.Position, artifactIds.ToArray()));
                }
            }
        }
        
        private static Vector2Int[] _artifactSpawnSearchOrder = new Vector2Int[] {
            Vector2Int.down, Vector2Int.down + Vector2Int.left, Vector2Int.down + Vector2Int.right, Vector2Int.left, Vector2Int.right, Vector2Int.up + Vector2Int.left, Vector2Int.up, Vector2Int.up + Vector2Int.right,
        };

        /// <summary>
        /// This removes every garrison troop in the adventure state, not only those from this
        /// battle. The ToArray call takes a snapshot before the removal requests are queued.
        /// </summary>
        private void RemoveAllGarrisonTroops(IAbstractCommandResponseBuilder responseBuilder) {
            _adventureFacade.Troops.All.Where(x => x.ParentType == TroopParentType.Garrison).ToArray().ForEach(x => responseBuilder.Add(new RemoveTroopCommand.Request(x.Id)));
        }

        private void TryPerformPostBattleActions(ICommanderState attackingCommander, ICommanderState winningCommander, PostBattleAction[] postBattleActions, IAbstractCommandResponseBuilder responseBuilder) {
            // Post-battle actions run only when the attacker won and actions were supplied. A null
            // or empty array queues nothing.
            if (winningCommander.Id == attackingCommander.Id && postBattleActions != null && postBattleActions.Length > 0) {
                responseBuilder.Add(new PerformPostBattleActionsCommand.Request(postBattleActions));
            }
        }

        private void CalculateExperience(ICommanderState winningCommander, ICommanderState losingCommander, (BattleFinalizerTroopResult, ITroopState)[] troops, IAbstractCommandResponseBuilder responseBuilder) {
            // Each pair is converted to a calculator result. Survival is newSize > 0, health is
            // the unmodified MaxHealth, and value is the normalized base cost of one unit.
            var troopResults = troops.Select(x => new BattleCalculator.TroopResult {
                TeamId = x.Item1.teamId,
                IsAlive = x.Item1.newSize > 0,
                Kills = x.Item1.killCount,
                MaxHealth = x.Item2.Stats.MaxHealth.OriginalValue,
                GoldValueForOneUnit = _factionLookup.GetBaseTroopCost(x.Item2.Reference, 1).GetNormalizedValue()
            });
            // Only the winner gains XP. Both commanders are passed so the utility can weigh the
            // two sides.
            var gainedXp = FinalizeBattleUtility.CalculateGainedXp(winningCommander, new[] { winningCommander, losingCommander }, troopResults, _gameConfig, _adventureFacade.Teams, _aiAdventureDifficultySettings);
            responseBuilder.Add(new AddCommanderXPCommand.Request(winningCommander.Id, gainedXp, AddCommanderXPType.Default, XpSource.Other, true));
        }

        private void UpdateAdventureSpellQuickbar(ICommanderState commander, IAbstractCommandResponseBuilder responseBuilder) {
            // need to update the quickbar for query purposes, since it will be different now
            responseBuilder.Add(new UpdateAdventureSpellQuickbarCommand.Request(commander.Id, commander.SpellbookQuickbar));
        }

        
        private void CalculateNecromancy(ICommanderState winningCommander, (BattleFinalizerTroopResult, ITroopState)[] winningTroops, IAbstractCommandResponseBuilder responseBuilder) {
            // Every winning troop is sent with its killCount, including troops with a count of
            // zero. This is the same count that was subtracted from its size above.
            var slainTroops = winningTroops.Select(x => (new TroopReference(x.Item2.Reference, x.Item1.killCount))).ToArray();
            responseBuilder.Add(new NecromancyCommand.Request() { commanderId = winningCommander.Id, deadTroops = slainTroops });
        }
        
        private void KickOutEnemiesBehindWalls(ICommanderState winningCommander, ICommanderState losingCommander, IAbstractCommandResponseBuilder responseBuilder) {
            // Only a loser that was defending an entity can leave walls behind. Without one, this
            // step does nothing.
            var defendedEntity = _adventureFacade.GetDefendedEntity(losingCommander.Id);
            if (defendedEntity == null) return;
            
            // Walls at level 1 or below trigger nothing. Above that, commanders on all points
            // covered by the walled town are moved out relative to its position, with the winner's
            // team passed to the command.
            if (defendedEntity.TryGetComponent<IWallsComponent>(out var wallsComponent) &&
                wallsComponent.Level > 1) 
            {
                responseBuilder.Add(new MoveCommandersFromPointsCommand.Request(
                    winningCommander.TeamId,
                    LevelUpMapEntityWallsCommand.AllPointsCoveredByTownWithWalls(defendedEntity),
                    defendedEntity.Position,
                    true));
            }
        }
    }
}
