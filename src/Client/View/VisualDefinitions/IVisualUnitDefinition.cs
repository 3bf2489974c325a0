/*
 * Describes how a unit looks and moves: movement scale, duration and speed, battle and adventure
 * prefabs, a size offset class, battle effects for melee, ranged, damage taken and ground hits,
 * death knockback and bounce curves, and a portrait pixel offset.
 */
using Fennelia.Collections;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    public interface IVisualUnitDefinition
    {
        float MoveScale { get; }
        float MoveScaleDuration { get; }
        float MoveSpeed { get; }
        GameObject Prefab { get; }
        GameObject AdventurePrefab { get; }
        VisualUnitOffsetType OffsetType { get; }

        /// <summary>
        /// Melee effects on self, on the opponent, at attack start and on a critical hit against
        /// the opponent; the ranged group below mirrors this layout.
        /// </summary>
        BattleSpecialEffectEntry MeleeSelfEffect { get; }
        BattleSpecialEffectEntry MeleeOpponentEffect { get; }
        BattleSpecialEffectEntry BeginAttackEffect { get; }
        BattleSpecialEffectEntry CriticalMeleeOpponentEffect { get; }

        BattleSpecialEffectEntry BeginRangedAttackEffect { get; }
        BattleSpecialEffectEntry RangedSelfEffect { get; }
        BattleSpecialEffectEntry RangedOpponentEffect { get; }
        BattleSpecialEffectEntry CriticalRangedOpponentEffect { get; }

        BattleSpecialEffectEntry ReceiveDamageEffect { get; }
        BattleSpecialEffectEntry ReceiveDamageDeathEffect { get; }
        BattleSpecialEffectEntry ReceiveMassiveDamageEffect { get; }

        BattleSpecialEffectEntry HitGroundEffect { get; }
        BattleSpecialEffectEntry HitGroundBloodEffect { get; }

        AnimationCurve DeathKnockbackCurve { get; }
        AnimationCurve DeathBounceCurve { get; }
        float DeathBounceDuration { get; }

        Vector2Int PortraitPixelOffset { get; }
    }

    /// <summary>
    /// Three size classes, Small at 0 to Large at 2.
    /// </summary>
    public enum VisualUnitOffsetType
    {
        Small,
        Medium,
        Large
    }
}
