/*
 * Extension methods that let AI code fetch decision-input data by passing game objects instead of
 * raw keys. Each overload reads the Id of its team, commander, map entity or region arguments and
 * packs them, sometimes with extra values, into the key tuple that the matching input's own Get
 * expects, in that input's element order. Because key order matters, swapping two arguments of the
 * same type gives a different key rather than an error. No state is kept here, and each call goes
 * straight through to the input.
 */
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure {
  public static class AdventureDecisionInputExtensions {
    /// <summary>
    /// The key is ordered as (team holding the grudge, team checked against), so Get(a, b) and
    /// Get(b, a) address separate entries.
    /// </summary>
    public static GrudgeDecisionInput.Data Get(this GrudgeDecisionInput input, ITeamState teamWithGrudge, ITeamState teamToCheckGrudgeAgainst) {
      return input.Get((teamWithGrudge.Id, teamToCheckGrudgeAgainst.Id));
    }

    public static TheoreticalMaxTroopValueDecisionInput.Data Get(this TheoreticalMaxTroopValueDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    public static CommanderThreatLevelDecisionInput.Data Get(this CommanderThreatLevelDecisionInput input, ICommanderState attackingCommander, ICommanderState defendingCommander) {
      return input.Get((attackingCommander.Id, defendingCommander.Id));
    }

    public static CommanderRegionDecisionInput.Data Get(this CommanderRegionDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    public static CommanderReviveDecisionInput.Data Get(this CommanderReviveDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    /// <summary>
    /// The troop reference goes into the key as it is, not reduced to an id, and pairs with the
    /// commander id to select an entry per commander and troop.
    /// </summary>
    public static CommanderSpecializationDecisionInput.Data Get(this CommanderSpecializationDecisionInput input, ICommanderState commander, TroopReference troop) {
      return input.Get((commander.Id, troop));
    }

    public static CommanderThreatValueDecisionInput.Data Get(this CommanderThreatValueDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    public static CommanderArmyValueDecisionInput.Data Get(this CommanderArmyValueDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    /// <summary>
    /// T only lets any region flavour be passed in; only region.Id enters the key, so T has no
    /// effect on which entry is read.
    /// </summary>
    public static RegionExploreValueScoreDecisionInput.Data Get<T>(this RegionExploreValueScoreDecisionInput input, ICommanderState commander, IRegion<T> region)
      where T : new() {
      return input.Get((commander.Id, region.Id));
    }

    public static MapEntityRegionDecisionInput.Data Get(this MapEntityRegionDecisionInput input, IMapEntity entity) {
      return input.Get(entity.Id);
    }

    public static MapEntityThreatLevelDecisionInput.Data Get(this MapEntityThreatLevelDecisionInput input, ICommanderState actingCommander, IMapEntity defendingMapEntity, bool includeDefendingCommander = true) {
      // includeDefendingCommander is part of the key, so the same commander and entity give two
      // distinct entries, one with the defender's commander counted and one without. Callers that
      // omit the flag get the true variant.
      return input.Get((actingCommander.Id, defendingMapEntity.Id, includeDefendingCommander));
    }

    public static ResourceNeedScoreDecisionInput.Data Get(this ResourceNeedScoreDecisionInput input, ITeamState team) {
      return input.Get(team.Id);
    }

    /// <summary>
    /// The key is (commander, from region, to region, target tile), so the same region pair with a
    /// different target position is a different entry.
    /// </summary>
    public static NearestSafeRegionPathDecisionInput.Data Get<T>(this NearestSafeRegionPathDecisionInput input, ICommanderState commander, IRegion<T> from, IRegion<T> to, Vector2Int targetPosition) 
      where T : new() {
      return input.Get((commander.Id, from.Id, to.Id, targetPosition));
    }

    public static RegionTraversalCostDecisionInput.Data Get<T>(this RegionTraversalCostDecisionInput input, ICommanderState commander, IRegion<T> region)
      where T : new () {
      return input.Get((commander.Id, region.Id));
    }

    public static RegionRoamingThreatDecisionInput.Data Get<T>(this RegionRoamingThreatDecisionInput input, ICommanderState commander, IRegion<T> region)
      where T : new() {
      return input.Get((commander.Id, region.Id));
    }

    public static ArmyRecruitmentDecisionInput.Data Get(this ArmyRecruitmentDecisionInput input, ICommanderState receivingCommander, IMapEntity mapEntity) {
      // Each id is paired with its TroopParentType, so a commander and a map entity that share a
      // numeric id still produce distinct keys. In all three overloads the receiver comes first
      // and the source second.
      return input.Get((receivingCommander.Id, TroopParentType.Commander, mapEntity.Id, TroopParentType.MapEntity));
    }

    public static ArmyRecruitmentDecisionInput.Data Get(this ArmyRecruitmentDecisionInput input, ICommanderState receivingCommander, ICommanderState givingCommander) {
      return input.Get((receivingCommander.Id, TroopParentType.Commander, givingCommander.Id, TroopParentType.Commander));
    }

    public static ArmyRecruitmentDecisionInput.Data Get(this ArmyRecruitmentDecisionInput input, IMapEntity receivingMapEntity, IMapEntity sourceMapEntity)
    {
      return input.Get((receivingMapEntity.Id, TroopParentType.MapEntity, sourceMapEntity.Id, TroopParentType.MapEntity));
    }

    public static StandGuardDecisionInput.Data Get(this StandGuardDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    public static ModifyThreatPerceptionDecisionInput.Data Get(this ModifyThreatPerceptionDecisionInput input, ICommanderState commander) {
      return input.Get(commander.Id);
    }

    public static CommanderRecruitmentScoreAtEntityDecisionInput.Data Get(this CommanderRecruitmentScoreAtEntityDecisionInput input, ICommanderState commander, IMapEntity entity) {
      return input.Get((commander.Id, entity.Id));
    }

    public static AdjacentExplorableRegions.Data Get<T>(this AdjacentExplorableRegions input, ICommanderState commander, IRegion<T> region)
      where T : new() {
      return input.Get((commander.Id, region.Id));
    }

    public static PredicamentsDecisionInput.Data Get(this PredicamentsDecisionInput input, ITeamState team) {
      return input.Get(team.Id);
    }

    public static EconomyDecisionInput.Data Get(this EconomyDecisionInput input, ITeamState team) {
      return input.Get(team.Id);
    }

    public static PreferenceDecisionInput.Data Get(this PreferenceDecisionInput input, ITeamState team) {
      return input.Get(team.Id);
    }

    public static MapEntityRecruitableTroopsDecisionInput.Data Get(this MapEntityRecruitableTroopsDecisionInput input, IMapEntity mapEntity) {
      return input.Get(mapEntity.Id);
    }

    /// <summary>
    /// Ordered as the commander judging the threat, then the commander judged.
    /// </summary>
    public static CommanderThreatDecisionInput.Data Get(this CommanderThreatDecisionInput input, ICommanderState commander, ICommanderState otherCommander) {
      return input.Get((commander.Id, otherCommander.Id));
    }

    /// <summary>
    /// The first key element is read back as a commander id, so the commander's id goes there.
    /// </summary>
    public static MapEntityDefenseDecisionInput.Data Get(this MapEntityDefenseDecisionInput input, ICommanderState commander, IMapEntity mapEntity) {
      return input.Get((commander.Id, mapEntity.Id));
    }

    public static GamePhaseDecisionInput.Data Get(this GamePhaseDecisionInput input, ITeamState team) {
      return input.Get(team.Id);
    }

    /// <summary>
    /// This overload takes no target position. It targets the first tile of the destination region
    /// and forwards to the four-argument overload, so it shares entries with calls that pass that
    /// same tile explicitly.
    /// </summary>
    public static NearestSafeRegionPathDecisionInput.Data Get<T>(this NearestSafeRegionPathDecisionInput input, ICommanderState commander, IRegion<T> from, IRegion<T> to)
      where T : new() {
      // First() throws InvalidOperationException when the destination region has no tiles. Which
      // tile counts as first depends on the order of the region's Tiles collection.
      return input.Get(commander, from, to, to.Tiles.First());
    }
  }
}
