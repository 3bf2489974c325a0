/*
 * Read-only record of a battle: location, statistics, map entity and reclaim flag, claim actions,
 * loot, whether it can be replayed manually, both sides' troop placements, the map and the
 * attacker's post-battle actions.
 */
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Statistics;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public interface IBattleResult
    {
        Vector2Int Location { get; }
        IBattleStatistics Statistics { get; }
        int MapEntityId { get; }
        bool MapEntityWasReclaimed { get; }

        ClaimMapEntityAction[] ClaimActions { get; }
        BattleLoot Loot { get; }
        bool CanBeReplayedManually { get; }

        BattleTroopPlacementDefinition[] AttackerTroopPlacements { get; }
        BattleTroopPlacementDefinition[] DefenderTroopPlacements { get; }

        MapFormat Map { get; }
        PostBattleAction[] AttackerPostBattleActions { get; }
    }
}
