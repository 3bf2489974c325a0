/*
 * Declares the game-state contracts for commanders, player commands and the level map.
 * ICommonCommanderFacade keeps the commander collection and answers lookups by id, team or
 * partnership. ICommonCommandsFacade pairs most actions with a check that takes the same
 * arguments, and reports outcomes through settable Action callbacks. ICommonLevelFacade adds
 * exploration, spawn point search, pathfinding and distance queries on top of the map manager and
 * provider contracts it inherits. FightOrFlightResult gives fixed numeric codes for one outcome
 * choice. Only signatures are declared, so the behaviour comes from the implementing classes.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Commander;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Unity.Mathematics;
using SongsOfConquest.Common.Skills;
using Fennelia.Pathfinding.Internal;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Events.Battle;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    /// <summary>
    /// Commanders are added as whole state objects, but they are removed, fetched and named by int
    /// id.
    /// </summary>
    public interface ICommonCommanderFacade {
        string GetName(int id);
        IEnumerable<ICommanderState> All { get; }
        void Add(ICommanderState state);
        void Remove(int id);
        void Clear();
        int Count { get; }

        void UpdatePosition(int commanderId, Vector2Int newPosition);
        void SetCommanderInternalState(int commanderId, CommanderInternalState newInternalState);
        ICommanderState Get(int id);
        /// <summary>
        /// With the defaults, dead and empty commanders are left out and stored ones are kept. The
        /// partnership query has no stored flag and returns an IEnumerable, not an array.
        /// </summary>
        ICommanderState[] GetForTeam(int id, bool includeDead = false, bool includeEmpty = false, bool includeStored = true);
        IEnumerable<ICommanderState> GetForPartnership(int teamId, bool includeDead = false, bool includeEmpty = false);
        /// <summary>
        /// Both point queries take the asking team as well as the tile.
        /// </summary>
        ICommanderState GetAtPoint(int teamId, Vector2Int tilePosition);
        bool ExistsAtPoint(int teamId, Vector2Int tilePosition);
        /// <summary>
        /// The defender can be given as a commander id or as a bare TroopReference array. In both
        /// overloads the attacker is a commander id.
        /// </summary>
        ThreatLevelPayload GetThreatLevel(int defendingCommanderId, int attackingCommanderId);
        ThreatLevelPayload GetThreatLevel(TroopReference[] defendingArmy, int attackingCommanderId);
        ITroopState[] GetArmy(int commanderId);
        int GetArmyValue(int commanderId);
        /// <summary>
        /// Army value has the same two forms, so troops can be valued without naming a commander.
        /// </summary>
        int GetArmyValue(TroopReference[] troops);
        int GetTotalEssenceIncome(int commanderId, EssenceType type);
        int GetTroopEssenceIncome(int commanderId, EssenceType essenceType);
        /// <summary>
        /// The income queries take one EssenceType each, while this returns an amount for each
        /// type, keyed in a Dictionary.
        /// </summary>
        Dictionary<EssenceType, int> GetTotalEssenceAmounts(int commanderId);
        /// <summary>
        /// Revive cost and wait time pair with CanReviveCommander and ReviveCommander on the
        /// commands contract.
        /// </summary>
        Cost GetReviveCost(int commanderId);
        int GetRoundsUntilRevival(int commanderId);
        ICommanderDefinition GetDefinition(int id);
        /// <summary>
        /// A definition can be looked up by id or straight from a state already held.
        /// </summary>
        ICommanderDefinition GetDefinition(ICommanderState commander);
        void ResetDynamicMapCaches(bool cleanSlate);
        /// <summary>
        /// GetBestForTeam caps the result at count; GetSpecificForTeam instead takes the wanted
        /// CommanderReference list.
        /// </summary>
        IEnumerable<ICommanderState> GetBestForTeam(int teamId, int count);
        public IEnumerable<ICommanderState> GetSpecificForTeam(int teamId, IEnumerable<CommanderReference> references);
        /// <summary>
        /// Zone points come back as Unity.Mathematics int2 rather than the Vector2Int used by the
        /// other lookups, so callers convert between the two types.
        /// </summary>
        IEnumerable<int2> GetZoneOfControlPoints(int teamId, int commanderId);
        /// <summary>
        /// Returns a float total, while the stat block exposes XpMultiplier as an int modifiable
        /// stat.
        /// </summary>
        float GetTotalXPMultiplier(ICommanderState commander);
        void SetAsLastUsed(int commanderId);
    }

    /// <summary>
    /// Each member has an explicit value, so reordering the members leaves the stored numbers
    /// unchanged, and default(FightOrFlightResult) is Nothing.
    /// </summary>
    public enum FightOrFlightResult : int {
        Nothing = 0,
        JoinForFree = 1,
        JoinForGold = 2,
        Flee = 3
    }

    /// <summary>
    /// Executing methods return void and report nothing back directly. Call the matching Can method
    /// first with identical arguments. Some checks return bool, others a ValidationResult.
    /// </summary>
    public interface ICommonCommandsFacade {
        //Commander Actions
        bool CanMove(int commanderId, Vector2Int destination);
        /// <summary>
        /// Pairs with CanMove just above and takes the same commander id and destination tile.
        /// </summary>
        void Move(int commanderId, Vector2Int destination);
        /// <summary>
        /// The amount is a float, matching the float Movement stat.
        /// </summary>
        void DecreaseMovement(int commanderId, float amountToDecrease);
        /// <summary>
        /// Readiness is set per team, not per commander.
        /// </summary>
        bool CanSetReadyToEndTurn(int teamId, bool isReadyToEndTurn);
        void SetReadyToEndTurn(int teamId, bool isReadyToEndTurn);
        void SetMapSettings(MapSettings newSettings);
        /// <summary>
        /// isQuickBattle defaults to false. Attack has no such flag, and its handling defaults to
        /// FightOrFlightHandling.NoDecisionMade.
        /// </summary>
        bool CanAttack(int attackingCommanderId, int defendingCommanderId, bool isQuickBattle = false);
        void Attack(int attackingCommanderId, int defendingCommanderId, AttackCommanderCommand.FightOrFlightHandling fightOrFlightHandling = AttackCommanderCommand.FightOrFlightHandling.NoDecisionMade);
        /// <summary>
        /// These three calls name the attacking commander and the other commander, with no separate
        /// check.
        /// </summary>
        void CancelAttack(int attackingCommanderId, int defendingCommanderId);
        void AcceptOfferToJoin(int attackingCommanderId, int joiningCommanderId);
        void DisbandJoiningHostileCommander(int attackingCommanderId, int joiningCommanderId);
        /// <summary>
        /// The component is identified by its runtime System.Type, and the check takes exactly the
        /// same four arguments.
        /// </summary>
        void SendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType, IMapEntityResult result);
        bool CanSendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType, IMapEntityResult result);

        /// <summary>
        /// Skill selection is initiated for a commander before ChooseCommanderSkill is called with
        /// a SkillReference.
        /// </summary>
        void InitiateSkillSelectionForCommander(int commanderId);
        void ChooseCommanderSkill(int commanderId, SkillReference chosenSkill);
        /// <summary>
        /// The check takes only the commander id, not the skill to be chosen.
        /// </summary>
        ValidationResult CanChoseSkillSkill(int commanderId);

        ValidationResult CanLevelUpMapEntity(int mapEntityId);
        void LevelUpMapEntity(int mapEntityId);
        /// <summary>
        /// Walls have their own check and action, separate from levelling the entity itself.
        /// </summary>
        ValidationResult CanLevelUpMapEntityWalls(int mapEntityId);
        void LevelUpMapEntityWalls(int mapEntityId);

        /// <summary>
        /// A building is chosen by a ushort blueprint id.
        /// </summary>
        ValidationResult CanBuildOnBuildSite(int buildSiteId, ushort buildingBlueprintId);
        void BuildOnBuildSite(int buildSiteId, ushort buildingBlueprintId);

        /// <summary>
        /// The check has one overload by map entity id and one by world position, but BuyCommander
        /// itself takes only the world position.
        /// </summary>
        ValidationResult CanBuyCommander(int teamId, CommanderReference reference, int mapEntityId);
        ValidationResult CanBuyCommander(int teamId, CommanderReference reference, Vector2Int worldPosition);
        void BuyCommander(int teamId, CommanderReference reference, Vector2Int worldPosition);

        ValidationResult CanReviveCommander(int commanderId, Vector2Int spawnPosition);
        void ReviveCommander(int commanderId, Vector2Int spawnPosition);

        bool CanSellBuilding(int mapEntityId);
        void SellBuilding(int mapEntityId);

        bool CanCancelConstruction(int mapEntityId);
        void CancelConstruction(int mapEntityId);

        /// <summary>
        /// The recruitment pool is passed in as an object, not as an id.
        /// </summary>
        bool CanBuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool);
        void BuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool);

        /// <summary>
        /// Has no matching check. It takes the troop placements and the quick-battle wish together.
        /// </summary>
        void SetAsReadyForBattle(int commanderId, BattleTroopPlacementDefinition[] troopPlacements, bool wantsQuickBattle);

        bool CanMarketplaceConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount);
        void MarketplaceConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount);

        ValidationResult CanBuyResearch(int mapEntityId, ResearchTypes type, int teamId);
        void BuyResearch(int mapEntityId, ResearchTypes type, int teamId);

        /// <summary>
        /// A split names the size, the formation index and the destination parent, so one call can
        /// also move the split part elsewhere.
        /// </summary>
        bool CanSplitTroop(int troopId, int sizeToSplit, int newFormationIndex, int destinationParentId, TroopParentType destinationParentType);
        void SplitTroop(int troopId, int sizeToSplit, int newFormationIndex, int destinationParentId, TroopParentType destinationParentType);

        /// <summary>
        /// Each side of a swap is described in full, so the two troops may sit under different
        /// parents or parent types.
        /// </summary>
        bool CanSwapTroopPlace(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2, int formationIndex2, int parentId2, TroopParentType parentType2);
        void SwapTroopPlace(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2, int formationIndex2, int parentId2, TroopParentType parentType2);
        /// <summary>
        /// Has no matching check.
        /// </summary>
        void AutoMergeTroops(int parentId, TroopParentType parentType);

        ValidationResult CanRemoveTroop(int troopId);
        void RemoveTroop(int troopId);

        ValidationResult CanSwapTroops(int commander1Id, int commander2Id);
        void SwapTroops(int commander1Id, int commander2Id);

        /// <summary>
        /// Moves everything from one parent to another, each given by type and id.
        /// </summary>
        bool CanMassMoveTroops(TroopParentType fromType, int fromParentId, TroopParentType toType, int toParentId);
        void MassMoveTroops(TroopParentType fromType, int fromParentId, TroopParentType toType, int toParentId);

        bool CanStoreCommander(int commanderId, int mapEntityId);
        void StoreCommander(int commanderId, int mapEntityId);
        /// <summary>
        /// EjectCommander has no check next to it. CanEjectCommander, further down, takes the same
        /// map entity id.
        /// </summary>
        void EjectCommander(int mapEntityId);
        /// <summary>
        /// Unlike most commander checks, this one returns bool.
        /// </summary>
        bool CanDisbandCommander(int commanderId);
        void DisbandCommander(int commanderId);
        ValidationResult CanEjectCommander(int mapEntityId);

        void SetRallyPointTownSelection(int rallyPointId, int chosenTownId);
        void ClearRallyPointTownSelection(int rallyPointId);

        /// <summary>
        /// Convert, raze, occupy and loot have no check of their own. Only ChangeSiege has
        /// CanChangeSiege, which takes the same claim state.
        /// </summary>
        void SiegeConvert(int attackingCommanderId, int mapEntityId);
        void SiegeRaze(int attackingCommanderId, int mapEntityId);
        void SiegeOccupy(int attackingCommanderId, int mapEntityId);
        void ChangeSiege(int mapEntityId, MapEntityClaimState state);
        ValidationResult CanChangeSiege(int mapEntityId, MapEntityClaimState state);
        void SiegeLoot(int attackingCommanderId, int mapEntityId);
        /// <summary>
        /// The quickbar is replaced with the whole int array in one call.
        /// </summary>
        void UpdateSpellbookQuickbar(int commanderId, int[] quickbar);

        void SetTeamAiGrudge(int teamId, int teamIdToGrudgeAgainst, float value);

        /// <summary>
        /// amount defaults to -1 in both the check and the action, so calls that omit it stay
        /// matched.
        /// </summary>
        void UpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount = -1);
        ValidationResult CanUpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount = -1);
        /// <summary>
        /// Pool upgrades work on a TroopReference plus team and map entity, not on a troop id.
        /// </summary>
        ValidationResult CanUpgradeTroopsInPool(TroopReference troopReference, int teamId, int mapEntityId);
        void UpgradeTroopsInPool(TroopReference troopReference, int teamId, int mapEntityId);

        /// <summary>
        /// An artifact is placed by InventorySlot and a position index. Give and its check take the
        /// same pair.
        /// </summary>
        void RearrangeArtifact(int artifactId, InventorySlot targetSlot, int positionIndex);
        void CreateArtifact(ArtifactReference reference, int ownerId);
        /// <summary>
        /// The batch version takes an array of references for a single owner.
        /// </summary>
        void CreateArtifacts(ArtifactReference[] references, int ownerId);
        ValidationResult CanRearrangeArtifact(int artifactId, InventorySlot targetSlot, int positionIndex);
        void GiveArtifact(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex);
        void DestroyArtifact(int artifactId);
        ValidationResult CanDestroyArtifact(int artifactId);
        void DropArtifactOnGround(int artifactId, Vector2Int dropPosition);
        ValidationResult CanDropArtifactOnGround(int artifactId, Vector2Int dropPosition);
        ValidationResult CanGiveArtifact(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex);
        /// <summary>
        /// Commander, market and artifact are all plain int ids.
        /// </summary>
        ValidationResult CanBuyArtifactFromMarket(int commander, int artifactMarket, int artifact);
        void BuyArtifactFromMarket(int commander, int artifactMarket, int artifact);
        ValidationResult CanSellArtifactToMarket(int commander, int artifactMarket, int artifact);
        void SellArtifactToMarket(int commander, int artifactMarket, int artifact);

        void Tutor(int commander1Id, int commander2Id);
        ValidationResult CanTutor(int commander1Id, int commander2Id);

        void FinalizeBattle();
        /// <summary>
        /// Both sides pass their placements, but only the attacker passes post-battle actions.
        /// </summary>
        void ReplayQuickBattleInManualMode(MapFormat map,
            int attackingCommanderId, BattleTroopPlacementDefinition[] attackerPlacements, PostBattleAction[] attackerPostBattleActions,
            int defendingCommanderId, BattleTroopPlacementDefinition[] defenderPlacements);

        /// <summary>
        /// The set check returns a ValidationResult, while the toggle check returns bool.
        /// </summary>
        void SetNonAggressionPactStatus(int fromTeamId, int toTeamId, bool newStatus);
        ValidationResult CanSetNonAggressionPactStatus(int fromTeamId, int toTeamId, bool newStatus);
        void ToggleNonAggressionPactStatus(int fromTeamId, int toTeamId);
        bool CanToggleNonAggressionPactStatus(int fromTeamId, int toTeamId);

        //Commander Events (On...)
        Action<OnTriggerPayload> OnTrigger { get; set; }
        /// <summary>
        /// These are settable Action properties, not events. Attaching with = replaces every
        /// handler already there, so subscribers combine handlers with += instead. Any holder can
        /// also invoke them.
        /// </summary>
        Action OnTriggerSeriesCompleted { get; set; }
        Action OnFadeToBlack { get; set; }
        Action<AdventureGameResult> OnWinConditionComplete { get; set; }
        Action<int> OnTeamKilled { get; set; }
        /// <summary>
        /// OnAnyCommand carries no data, while OnCommand passes the ICommandResponse.
        /// </summary>
        Action OnAnyCommand { get; set; }
        Action<ICommandResponse> OnCommand { get; set; }
        Action<ICommanderState> OnCommanderAdded { get; set; }
        Action<OnCommanderRemovedPayload> OnCommanderRemoved { get; set; }
        Action<int> OnCommanderRevived { get; set; }
        Action<int, int, SetNonAggressionPactStatusCommand.Reason> OnNonAggressionPactUpdated { get; set; }
        Action<int, Vector2Int> OnDropArtifactOnGround { get; set; }
        Action<OnMapEntityClaimedPayload> OnMapEntityClaimed { get; set; }
        Action<int> OnMapEntityCreated { get; set; }
        Action<OnMapEntityDestroyedPayload> OnMapEntityDestroyed { get; set; }
        Action<int> OnMapEntityEnabled { get; set; }
        Action<int> OnMapEntityDisabled { get; set; }
        Action<ConvertCommanderCommand.Response> OnCommanderConverted { get; set; }
        Action<int> OnCommanderStatisticsChanged { get; set; }
        Action<ICommanderState> OnCommanderInternalStateChanged { get; set; }
        Action<TeleportCommanderCommand.Response> OnCommanderTeleported { get; set; }
        Action<OnTeamLostPayload> OnTeamLost { get; set; }
        Action<OnMapEntityConvertCompletedPayload> OnMapEntityConvertCompleted { get; set; }
        Action<OnMapEntityRazeCompletedPayload> OnMapEntityRazeCompleted { get; set; }
        Action<int> OnTeamStatisticsChanged { get; set; }
        Action<OnTroopsUpdatedPayload> OnTroopsUpdated { get; set; }
        Action OnRecruitmentPoolUpdated { get; set; }
        /// <summary>
        /// Its payload is a named tuple of interactor and map entity ids.
        /// </summary>
        Action<(int interactorId, int mapEntityId)> OnInteractionResult { get; set; }
        Action<OnAttackCancelledPayload> OnAttackCancelled { get; set; }
        Action<OnHostileOffersToJoinPayload> OnHostileOffersToJoin { get; set; }
        Action<DisbandJoiningHostileCommanderPayload> OnDisbandJoiningHostileCommander { get; set; }
        Action<OnCommanderMovedPayload> OnCommanderMoved { get; set; }
        /// <summary>
        /// Takes an int and a bool with no names, so handlers depend on the order.
        /// </summary>
        Action<int, bool> OnCommanderVisibility { get; set; }
        Action<ICommanderState> OnCommanderMovementDecreased { get; set; }
        Action<OnNewTurnPayload> OnNewTurn { get; set; }
        Action<OnNewRoundPayload> OnNewRound { get; set; }
        Action<OnRoundDataUpdated> OnRoundDataUpdated { get; set; }
        Action<OnTurnQueueUpdatedPayload> OnTurnQueueUpdated { get; set; }
        Action OnMapSettingsUpdated { get; set; }
        Action OnBattleInitiated { get; set; }
        Action<IBattleResult> OnBattleResult { get; set; }
        Action<OnBattleFinalizedPayload> OnBattleFinalized { get; set; }
        Action<RandomEventResult> OnRandomEvent { get; set; }
        Action<OnResearchPurchasedPayload> OnResearchPurchased { get; set; }
        Action<int, bool> OnResearchStateChanged { get; set; }

        Action<OnBuildingPillagedPayload> OnBuildingPillaged { get; set; }
        Action<OnBuildingStateChangedPayload> OnBuildingStateChanged { get; set; }
        Action<OnConstructionStartedPayload> OnConstructionStarted { get; set; }
        Action<OnConstructionCancelledPayload> OnConstructionCancelled { get; set; }
        Action<OnConstructionUpdatedPayload> OnConstructionUpdated { get; set; }
        Action<OnConstructionCompletedPayload> OnConstructionCompleted { get; set; }

        //Host Migration
        Action<OnDisconnectedTeamDecisionMadePayload> OnDisconnectedTeamDecisionMade { get; set; }
        /// <summary>
        /// Notifies about host migration, client sync state and AI mode changes.
        /// </summary>
        Action<OnHostMigratedPayload> OnHostMigrated { get; set; }
        Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged { get; set; }
        Action<OnAiModeChangedPayload> OnAiModeChanged { get; set; }

        /// <summary>
        /// Carries no payload, unlike OnWinConditionComplete, which passes an AdventureGameResult.
        /// </summary>
        Action OnGameOver { get; set; }

        Action<OnSyncAdventureStateCompletePayload> OnSyncAdventureStateComplete { get; set; }
        /// <summary>
        /// Fires with no payload, whereas OnSyncAdventureStateComplete carries a payload.
        /// </summary>
        Action OnSyncAdventureStateAllClientsComplete { get; set; }

        /// <summary>
        /// An action with no check, placed among the callbacks.
        /// </summary>
        void SetEntityIsBroken(int mapEntityId, bool isBroken);
        Action<int> OnIncomeChanged { get; set; }

        Action<MagicGateNotificationCommand.Response> OnMagicGateStatusChanged { get; set; }

        /// <summary>
        /// Stores the AI preferences picked for a team in the given game phase.
        /// </summary>
        void SetTeamAiPreferences(int teamId, Ai.AiSelectorState.Entry[] preferences, Ai.Adventure.Calculator.AiGamePhase phase);
    }

    /// <summary>
    /// Any implementation also has to satisfy IMapManager and IMapProvider.
    /// </summary>
    public interface ICommonLevelFacade : IMapManager, IMapProvider {
        Action OnPathfinderCacheReady { get; set; }
        string GetFileName();
        LevelStartInfo StartInfo { get; }
        /// <summary>
        /// The silent and resetCaches flags are separate, so a map can be replaced without
        /// resetting caches.
        /// </summary>
        void ReplaceMap(MapFormat map, bool silent, bool resetCaches);
        /// <summary>
        /// The exploration cost is added by default. The static variants take no such flag.
        /// </summary>
        float GetTravelCost(int teamId, Vector2Int point, bool addExplorationCost = true);
        bool IsValidMoveDestination(int teamId, Vector2Int point);
        float GetStaticTravelCost(int teamId, Vector2Int point);
        bool IsValidMoveDestinationStatic(int teamId, Vector2Int point);
        bool IsOccupied(int teamId, int2 point);
        /// <summary>
        /// Exploration is kept per team and handed out as a raw byte array.
        /// </summary>
        void CreateExplorationForTeam(int teamId);
        byte[] GetExplorationForTeam(int teamId);
        /// <summary>
        /// teamId defaults to -1 and viewRadiusMultiplier to 1f. The second overload takes the
        /// entity object instead of its id.
        /// </summary>
        void ExploreMapEntity(int mapEntityId, int teamId = -1, float viewRadiusMultiplier = 1f);
        void ExploreMapEntity(IMapEntity mapEntity, int teamId = -1, float viewRadiusMultiplier = 1f);
        void ExploreCommander(ICommanderState commander, float viewRadiusMultiplier = 1f);
        /// <summary>
        /// radius is an int that defaults to 1, while PointsInCircle takes a float radius.
        /// </summary>
        void ExplorePoint(int teamId, Vector2Int point, int radius = 1);
        void ExplorePoints(int teamId, IEnumerable<Vector2Int> points, int radius = 1);
        /// <summary>
        /// Each overload returns a plain Vector2Int with no success flag. The longer ones add a
        /// neighbour order and a list of points to skip.
        /// </summary>
        Vector2Int TryGetSpawnPointForMapEntity(int mapEntityId, int teamId);
        Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, int teamId);
        Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, Vector2Int[] neighbourOrder, int teamId);
        Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, Vector2Int[] neighbourOrder, List<Vector2Int> pointsToIgnore, int teamId);
        (bool, Vector2Int, float, PathNode[]) GetReachablePointInPath(ICommanderState commander, Vector2Int targetPoint);
        /// <summary>
        /// GetReachablePointInPath above returns an unnamed four-part tuple, so callers read it by
        /// position. This method reports a point and a cost through out parameters.
        /// </summary>
        bool TryGetLastReachablePointInPath(PathNode[] path, int teamId, bool isTargetSolid, float movesLeft, out int2 resultPoint, out float resultCost);
        bool TryGetLastValidEndPoint(PathNode[] path, int teamId, out PathNode node);
        /// <summary>
        /// useFlooredTravelCost defaults to false, and the movement per round is a float.
        /// </summary>
        int NumRoundsToReach(PathNode[] path, int teamId, float movementPerRound, bool useFlooredTravelCost = false);
        bool GetIsPointExplored(int teamId, Vector2Int point);
        /// <summary>
        /// Commanders outside the team's partnership standing on tiles the team has explored.
        /// </summary>
        IEnumerable<ICommanderState> GetEnemyCommandersInExploredTiles(int teamId);
        /// <summary>
        /// Checks whether a point is inside the map for travel. Whether it is explored is a
        /// separate per-team query.
        /// </summary>
        bool IsPointWithinMapForTravel(Vector2Int point);
        /// <summary>
        /// cacheType defaults to PathfinderCacheType.None. One overload ends at a point, the other
        /// at a map entity.
        /// </summary>
        PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, PathfinderCacheType cacheType = PathfinderCacheType.None);
        PathNode[] PointsInPath(int teamId, Vector2Int from, IMapEntity entity, PathfinderCacheType cacheType = PathfinderCacheType.None);
        /// <summary>
        /// Takes the from and to tiles as two Vector2Int values.
        /// </summary>
        Action<Vector2Int, Vector2Int> OnPointsInPath { get; set; }
        /// <summary>
        /// A debug variant that takes int2 points and returns a DebugResult instead of a path.
        /// </summary>
        DebugResult PointsInPathDebug(int teamId, int2 from, int2 to);
        int Distance(Vector2Int a, Vector2Int b);
        /// <summary>
        /// Both distance measures return int.
        /// </summary>
        int DistancePythagorean(Vector2Int a, Vector2Int b);
        int2[] PointsInCircle(Vector2Int from, float radius);
        /// <summary>
        /// Returns nodes within a float reach and shares the cacheType default used by
        /// PointsInPath.
        /// </summary>
        PathNode[] PointsWithinReach(int teamId, Vector2Int point, float reach, PathfinderCacheType cacheType = PathfinderCacheType.None);
        bool IsPointWithinReach(int teamId, Vector2Int from, Vector2Int to, float reach);
        /// <summary>
        /// The closest reachable point can be found along a given path or toward a destination.
        /// </summary>
        PathNode GetClosestReachablePoint(int teamId, Vector2Int from, PathNode[] path, float movesLeft);
        PathNode GetClosestReachablePoint(int teamId, Vector2Int from, Vector2Int to, float movesLeft);
        bool HasReachableNeighbour(ICommanderState commander);
        /// <summary>
        /// On success, the chosen destination and its path come back through out parameters.
        /// </summary>
        bool TryGetShortestPathToPoints(int teamId, Vector2Int from, IReadOnlyList<Vector2Int> to, out Vector2Int destination, out PathNode[] path, PathfinderCacheType cacheType = PathfinderCacheType.None);
        bool AreNeighbors(int2 pointA, int2 pointB);
        /// <summary>
        /// Neighbour checks accept either int2 or Vector2Int. Elevation is tested separately or
        /// together with adjacency.
        /// </summary>
        bool AreNeighbors(Vector2Int pointA, Vector2Int pointB);
        bool HasValidElevationDifference(Vector2Int pointA, Vector2Int pointB);
        bool AreNeighboursWithValidElevationDifference(Vector2Int pointA, Vector2Int pointB);

        /// <summary>
        /// Points are marked dirty one at a time or as a batch.
        /// </summary>
        void SetMapEntityCachePointAsDirty(Vector2Int point);
        void SetMapEntityCachePointsAsDirty(IEnumerable<Vector2Int> points);
        /// <summary>
        /// Returns a float3 world position for an int2 tile.
        /// </summary>
        float3 PointToWorld(int2 point);
    }
}
