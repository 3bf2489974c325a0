/*
 * Immutable description of one candidate battle move: the acting troop, plus an optional target
 * troop, target map entity and destination cell. The constructor only stores its arguments, and
 * every property is get-only, so the values stay fixed once built.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class BattleOptionContext
    {
        public IBattleTroopState ActingTroop { get; }
        [CanBeNull] public IBattleTroopState TargetTroop { get; }
        [CanBeNull] public IMapEntity TargetMapEntity { get; }
        public Vector2Int? MoveToPosition { get; }

        public BattleOptionContext(IBattleTroopState actingTroop, [CanBeNull]  IBattleTroopState targetTroop, IMapEntity targetMapEntity,Vector2Int? moveToPosition)
        {
            ActingTroop = actingTroop;
            TargetTroop = targetTroop;
            TargetMapEntity = targetMapEntity;
            MoveToPosition = moveToPosition;
        }
    }
}
