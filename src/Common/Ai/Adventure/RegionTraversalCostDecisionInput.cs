/*
 * Computes how costly it is for a given commander to cross a region: the pathfinder's default cost
 * for that region plus a penalty for each hostile, non-empty commander standing in it. The penalty
 * depends on the threat level that CommanderThreatLevelDecisionInput assigns to that enemy from
 * the acting commander's point of view. So the same region can cost different amounts for
 * different commanders.
 */
using SongsOfConquest.Regions;
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class RegionTraversalCostDecisionInput : AbstractDecisionInputCache<(int commanderId, int regionId), RegionTraversalCostDecisionInput.Data> {
    //----------- Inject -----------
    [Inject] private IRegionManager<AdventureRegionData> _regionManager;
    [Inject] private RegionPathfinder<AdventureRegionData> _regionPathfinder;
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private CommanderThreatLevelDecisionInput _threatLevelInput;

    public class Data {
      public int TraversalCost;
      public Data(int traversalCost) {
        TraversalCost = traversalCost;
      }
    }

    public RegionTraversalCostDecisionInput(List<IInvalidationPolicy<(int commanderId, int regionId)>> keyPolicies,
      List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

    protected override Data Create((int commanderId, int regionId) key) {
      var region = _regionManager.Data.All[key.regionId];
      var commander = _adventureFacade.Commanders.Get(key.commanderId);

      var regionThreatTraversalCostModifier = 0;
      // Penalties add up. For example, a region holding one Fair and one Risky enemy costs 20 +
      // 1000 = 1020 above its default cost.
      foreach (var enemyCommander in region.Data.Commanders) {
        if (IsRoamingEnemy(commander, enemyCommander.Value)) {
          regionThreatTraversalCostModifier += GetEnemyThreatTraversalCost(commander, enemyCommander.Value);
        }
      }

      return new Data(_regionPathfinder.DefaultRegionTraversalCost(region) + regionThreatTraversalCostModifier);
    }

    /// <summary>
    /// Commanders with empty armies add no penalty, and neither do commanders whose team is in
    /// partnership with the acting commander's team.
    /// </summary>
    private bool IsRoamingEnemy(ICommanderState actingCommander, ICommanderState potentialEnemy) =>
      !potentialEnemy.GetIsEmpty() && !AdventureFacade.Teams.IsInPartnership(actingCommander.TeamId, potentialEnemy.TeamId);

    private int GetEnemyThreatTraversalCost(ICommanderState actingCommander, ICommanderState enemyCommander) {
      var input = _threatLevelInput.Get(actingCommander, enemyCommander);

      // Insignificant and Simple threats add nothing, so weak enemies do not push paths away. Any
      // ThreatLevel not listed here throws ArgumentOutOfRangeException, so new levels must be
      // added to this switch.
      return input.Threat.threatLevel switch {
        ThreatLevel.Insignificant => 0,
        ThreatLevel.Simple => 0,
        ThreatLevel.Fair => 20,
        ThreatLevel.Risky => 1000,
        ThreatLevel.Worthy => 1800,
        ThreatLevel.Challenging => 2000,
        ThreatLevel.Overwhelming => 2200,
        ThreatLevel.Deadly => 2700,
        ThreatLevel.Futile => 3000,
        _ => throw new ArgumentOutOfRangeException()
      };
    }
  }
}
