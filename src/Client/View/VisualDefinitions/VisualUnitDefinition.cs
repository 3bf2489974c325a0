/*
 * An editor asset of how one unit looks and moves, read through IVisualUnitDefinition. It covers
 * movement scale and speed, battle and adventure prefabs, an offset type, and the battle effects
 * for each attack and hit moment. It also holds the death knockback and bounce curves and the
 * portrait pixel offset. Each property returns its serialized field unchanged.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>The drawing data of a unit, set in the editor and loaded by path.</summary>
    [CreateAssetMenu(menuName = "Definitions/VisualUnitDefinition")]
    public class VisualUnitDefinition : ScriptableObject, IVisualUnitDefinition
    {
        /// <summary>
        /// Scale and speed default to 1 and the scale duration to 0.
        /// </summary>
        [SerializeField] private float _moveScale = 1f;
        [SerializeField] private float _moveScaleDuration;
        [SerializeField] private float _moveSpeed = 1f;
        [SerializeField] private GameObject _prefab;
        [SerializeField] private GameObject _adventurePrefab;
        [SerializeField] private VisualUnitOffsetType _offsetType;

        /// <summary>
        /// Every new entry starts at BattleSpecialEffectEntry.NoEffectId (1), so a slot left unset
        /// names the effect that shows nothing instead of being null.
        /// </summary>
        [SerializeField] private BattleSpecialEffectEntry _meleeSelfEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _meleeOpponentEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _beginAttackEffect = new BattleSpecialEffectEntry();
        /// <summary>
        /// Critical hits have their own entries, separate from the normal melee and ranged opponent
        /// effects.
        /// </summary>
        [SerializeField] private BattleSpecialEffectEntry _criticalMeleeOpponentEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _beginRangedAttackEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _rangedSelfEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _rangedOpponentEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _criticalRangedOpponentEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _receiveDamageEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _receiveDamageDeathEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _receiveMassiveDamageEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _hitGroundEffect = new BattleSpecialEffectEntry();
        [SerializeField] private BattleSpecialEffectEntry _hitGroundBloodEffect = new BattleSpecialEffectEntry();

        /// <summary>
        /// Both curves start as new curves with no keys.
        /// </summary>
        [SerializeField] private AnimationCurve _deathKnockbackCurve = new AnimationCurve();
        [SerializeField] private AnimationCurve _deathBounceCurve = new AnimationCurve();
        [SerializeField] private float _deathBounceDuration;
        /// <summary>
        /// Defaults to (0, 0).
        /// </summary>
        [SerializeField] private Vector2Int _portraitPixelOffset;

        public float MoveScale => _moveScale;
        public float MoveScaleDuration => _moveScaleDuration;
        public float MoveSpeed => _moveSpeed;
        public GameObject Prefab => _prefab;
        public GameObject AdventurePrefab => _adventurePrefab;
        public VisualUnitOffsetType OffsetType => _offsetType;
        /// <summary>
        /// Returns the entry instance held by the asset, not a copy.
        /// </summary>
        public BattleSpecialEffectEntry MeleeSelfEffect => _meleeSelfEffect;
        public BattleSpecialEffectEntry MeleeOpponentEffect => _meleeOpponentEffect;
        public BattleSpecialEffectEntry BeginAttackEffect => _beginAttackEffect;
        public BattleSpecialEffectEntry CriticalMeleeOpponentEffect => _criticalMeleeOpponentEffect;
        public BattleSpecialEffectEntry BeginRangedAttackEffect => _beginRangedAttackEffect;
        public BattleSpecialEffectEntry RangedSelfEffect => _rangedSelfEffect;
        public BattleSpecialEffectEntry RangedOpponentEffect => _rangedOpponentEffect;
        public BattleSpecialEffectEntry CriticalRangedOpponentEffect => _criticalRangedOpponentEffect;
        public BattleSpecialEffectEntry ReceiveDamageEffect => _receiveDamageEffect;
        public BattleSpecialEffectEntry ReceiveDamageDeathEffect => _receiveDamageDeathEffect;
        public BattleSpecialEffectEntry ReceiveMassiveDamageEffect => _receiveMassiveDamageEffect;
        public BattleSpecialEffectEntry HitGroundEffect => _hitGroundEffect;
        public BattleSpecialEffectEntry HitGroundBloodEffect => _hitGroundBloodEffect;
        public AnimationCurve DeathKnockbackCurve => _deathKnockbackCurve;
        public AnimationCurve DeathBounceCurve => _deathBounceCurve;
        public float DeathBounceDuration => _deathBounceDuration;
        public Vector2Int PortraitPixelOffset => _portraitPixelOffset;
    }
}
