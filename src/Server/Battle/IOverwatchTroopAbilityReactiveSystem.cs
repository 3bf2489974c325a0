/*
 * Given a target troop and a position, yields the battle troops whose overwatch or spearwall
 * abilities are triggered there.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
    public interface IOverwatchTroopAbilityReactiveSystem
    {
        IEnumerable<IBattleTroopState> GetTriggeredOverwatchTroops(IBattleTroopState target, Vector2Int position);
        IEnumerable<IBattleTroopState> GetTriggeredSpearwallTroops(IBattleTroopState target, Vector2Int position);
    }
}
