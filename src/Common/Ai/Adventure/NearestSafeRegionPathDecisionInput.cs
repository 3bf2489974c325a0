/*
 * Finds a region-level path for a commander between two regions, heading toward a target tile, and
 * weights each region by a traversal cost specific to that commander. The cost comes from
 * RegionTraversalCostDecisionInput, so regions holding stronger hostile commanders cost more to
 * cross and the pathfinder tends to route around them.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using System.Collections.Generic;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class NearestSafeRegionPathDecisionInput : AbstractDecisionInputCache<
    (int commanderId, int fromRegionId, int toRegionId, Vector2Int target), NearestSafeRegionPathDecisionInput.Data> {
    //----------- Inject -----------
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private IRegionManager<AdventureRegionData> _regionManager;
    [Inject] private RegionPathfinder<AdventureRegionData> _regionPathFinder;
    [Inject] private RegionTraversalCostDecisionInput _traversalCostInput;

    public IRegionManager<AdventureRegionData> RegionManager => _regionManager;

    public class Data {
      public IEnumerable<RegionPathNode<AdventureRegionData>> Path;
      public Data(IEnumerable<RegionPathNode<AdventureRegionData>> path) {
        Path = path;
      }
    }

    public NearestSafeRegionPathDecisionInput(List<IInvalidationPolicy<(int commanderId, int fromRegionId, int toRegionId, Vector2Int target)>> keyPolicies,
      List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

    protected override Data Create((int commanderId, int fromRegionId, int toRegionId, Vector2Int target) key) {
      var commander = _adventureFacade.Commanders.Get(key.commanderId);

      return new(_regionPathFinder.FindPath(_regionManager.Data.All[key.fromRegionId],
        _regionManager.Data.All[key.toRegionId],
        commander,
        key.target,
        region => _traversalCostInput.Get((key.commanderId, region.Id)).TraversalCost));
    }
  }
}
