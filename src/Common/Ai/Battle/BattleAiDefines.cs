/*
 * Defines a Unity asset of integer score weights for battle AI decisions. BattleAiDefines is made
 * from the Create menu and holds one Considerations object. That object groups the weights into
 * long-term target selection, common, movement, entity attack, troop attack and ability sections.
 * Each section keeps its integers in private serialized fields, set in the inspector, and exposes
 * them through read-only properties, so code can read a weight but not change it. Nothing here
 * checks ranges: zero and negative values pass through as set.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// The menu path and file name decide where the asset appears in the Create menu and what it is
    /// called by default. The weight values live in the saved asset, not in code.
    /// </summary>
    [CreateAssetMenu(menuName = "Commanders/AI/BattleAiDefines", fileName = "BattleAiDefines")]
    public class BattleAiDefines : ScriptableObject
    {
        /// <summary>
        /// This is a public field, so Unity serializes it and code can replace the whole section
        /// object at runtime. The score integers inside cannot be replaced that way.
        /// </summary>
        public Considerations Considerations;
    }

    /// <summary>
    /// A plain serializable class, so Unity stores each instance inline inside the asset, one per
    /// field.
    /// </summary>
    [System.Serializable]
    public class Considerations
    {
        /// <summary>
        /// The field Common is of the section class below, not the namespace of the same name.
        /// </summary>
        public LongTerm LongTerm;
        public Common Common;
        public Movement Movement;
        public AttackEntity AttackEntity;
        public AttackTroop AttackTroop;
        public Ability Ability;
    }

    /// <summary>
    /// Adds a nesting level that holds only the target-selection weights.
    /// </summary>
    [System.Serializable]
    public class LongTerm
    {
        public TargetSelection TargetSelection;
    }

    [System.Serializable]
    public class TargetSelection
    {
        /// <summary>
        /// Unity keys saved values by field name. Renaming any of these fields drops the value
        /// stored in existing assets unless the old name is mapped with FormerlySerializedAs.
        /// </summary>
        [SerializeField] private int _baseScore;
        [SerializeField] private int _suicideRiskScore;
        [SerializeField] private int _distanceToTargetScore;
        [SerializeField] private int _isInSameRoomScore;
        [SerializeField] private int _isOutputDamagePreciseEnoughToKillScore;
        /// <summary>
        /// Set separately from AttackTroop's field of the same name. This property spells Dpr,
        /// while that one spells DPR.
        /// </summary>
        [SerializeField] private int _percentOfEnemyDPRRemovedScore;

        public int BaseScore => _baseScore;
        public int SuicideRiskScore => _suicideRiskScore;
        public int DistanceToTargetScore => _distanceToTargetScore;
        public int IsInSameRoomScore => _isInSameRoomScore;
        public int IsOutputDamagePreciseEnoughToKillScore => _isOutputDamagePreciseEnoughToKillScore;
        public int PercentOfEnemyDprRemovedScore => _percentOfEnemyDPRRemovedScore;
    }

    /// <summary>
    /// Inside this namespace the name Common resolves to this class before the enclosing
    /// SongsOfConquest.Common namespace. Code here that means the namespace must write it out in
    /// full.
    /// </summary>
    [System.Serializable]
    public class Common
    {
        /// <summary>
        /// The only weight in this section, read through StayPutScore.
        /// </summary>
        [SerializeField] private int _stayPutScore;

        public int StayPutScore => _stayPutScore;
    }

    /// <summary>
    /// Holds nineteen weights, each read through a property named after its field without the
    /// underscore.
    /// </summary>
    [System.Serializable]
    public class Movement
    {
        [SerializeField] private int _baseScore;
        [SerializeField] private int _canAlreadyDoMeleeAttackScore;
        [SerializeField] private int _canAlreadyDoRangedAttackScore;
        [SerializeField] private int _canMoveSafelyForMeleeScore;
        [SerializeField] private int _canMoveSafelyForRangedScore;
        [SerializeField] private int _canProtectRangedTroopsScore;
        [SerializeField] private int _canStopRangedAttackAtPositionScore;
        [SerializeField] private int _damageDuringMovementScore;
        [SerializeField] private int _distanceToEnemiesScore;
        [SerializeField] private int _distanceToTargetEnemyScore;
        [SerializeField] private int _elevationScore;
        /// <summary>
        /// A separate weight from _elevationScore; nothing in this class combines the two.
        /// </summary>
        [SerializeField] private int _elevationScoreMeleeBonus;
        /// <summary>
        /// Serialized under this exact name, without the leading underscore the other fields use;
        /// its property is FriendlyNeighbourTroopsScore.
        /// </summary>
        [SerializeField] private int friendlyNeighbourTroopsScore;
        [SerializeField] private int _friendlyRangedProtectionScore;
        [SerializeField] private int _isBlockingSiegeEntranceScore;
        /// <summary>
        /// Retreat and no-retreat are two independent weights, each set on its own in the asset.
        /// </summary>
        [SerializeField] private int _noRetreatScore;
        /// <summary>
        /// Independent of Ability's _overwatchScore; each section keeps its own value.
        /// </summary>
        [SerializeField] private int _overwatchScore;
        [SerializeField] private int _retreatScore;
        [SerializeField] private int _withinRangedAttackReachScore;

        public int BaseScore => _baseScore;
        public int CanAlreadyDoMeleeAttackScore => _canAlreadyDoMeleeAttackScore;
        public int CanAlreadyDoRangedAttackScore => _canAlreadyDoRangedAttackScore;
        public int CanMoveSafelyForMeleeScore => _canMoveSafelyForMeleeScore;
        public int CanMoveSafelyForRangedScore => _canMoveSafelyForRangedScore;
        public int CanProtectRangedTroopsScore => _canProtectRangedTroopsScore;
        public int CanStopRangedAttackAtPositionScore => _canStopRangedAttackAtPositionScore;
        public int DamageDuringMovementScore => _damageDuringMovementScore;
        public int DistanceToEnemiesScore => _distanceToEnemiesScore;
        public int DistanceToTargetEnemyScore => _distanceToTargetEnemyScore;
        public int ElevationScore => _elevationScore;
        public int ElevationScoreMeleeBonus => _elevationScoreMeleeBonus;
        public int FriendlyNeighbourTroopsScore => friendlyNeighbourTroopsScore;
        public int FriendlyRangedProtectionScore => _friendlyRangedProtectionScore;
        public int IsBlockingSiegeEntranceScore => _isBlockingSiegeEntranceScore;
        public int NoRetreatScore => _noRetreatScore;
        public int OverwatchScore => _overwatchScore;
        public int RetreatScore => _retreatScore;
        public int WithinRangedAttackReachScore => _withinRangedAttackReachScore;
    }

    [System.Serializable]
    public class AttackEntity
    {
        /// <summary>
        /// Each section has its own _baseScore. These are separate values, not one shared base.
        /// </summary>
        [SerializeField] private int _baseScore;
        [SerializeField] private int _canDestroyScore;
        [SerializeField] private int _isBlockingOwnPathToTargetScore;
        [SerializeField] private int _isBlockingPathToTargetScore;
        [SerializeField] private int _isGateScore;
        
        public int BaseScore => _baseScore;
        public int CanDestroyScore => _canDestroyScore;
        public int IsBlockingOwnPathToTargetScore => _isBlockingOwnPathToTargetScore;
        public int IsBlockingPathToTargetScore => _isBlockingPathToTargetScore;
        public int IsGateScore => _isGateScore;
    }

    /// <summary>
    /// Holds six weights. The last property, PostponeDueToReload, has no Score suffix but is read
    /// the same way.
    /// </summary>
    [System.Serializable]
    public class AttackTroop
    {
        [SerializeField] private int _baseScore;
        [SerializeField] private int _canSafelyAttackScore;
        [SerializeField] private int _friendlyFireScore;
        [SerializeField] private int _isAlreadySelectedScore;
        /// <summary>
        /// Set independently of TargetSelection's field of the same name; this property spells DPR
        /// in capitals.
        /// </summary>
        [SerializeField] private int _percentOfEnemyDPRRemovedScore;
        [SerializeField] private int _postponeDueToReload;
        
        public int BaseScore => _baseScore;
        public int CanSafelyAttackScore => _canSafelyAttackScore;
        public int FriendlyFireScore => _friendlyFireScore;
        public int IsAlreadySelectedScore => _isAlreadySelectedScore;
        public int PercentOfEnemyDPRRemovedScore => _percentOfEnemyDPRRemovedScore;
        public int PostponeDueToReload => _postponeDueToReload;
    }
    
    /// <summary>
    /// Holds a base score plus one weight per named ability, 27 fields in all. Adding a weight
    /// needs both a serialized field and a property, and the new field reads 0 in existing assets
    /// until it is set.
    /// </summary>
    [System.Serializable]
    public class Ability
    {
        [SerializeField] private int _baseScore;
        [SerializeField] private int _aimScore;
        [SerializeField] private int _aureliaEternalScore;
        [SerializeField] private int _bombardScore;
        [SerializeField] private int _bullRushScore;
        [SerializeField] private int _burrowScore;
        [SerializeField] private int _chargeEssenceScore;
        [SerializeField] private int _defendScore;
        [SerializeField] private int _drainEssenceScore;
        [SerializeField] private int _faeyFireScore;
        [SerializeField] private int _fearNoFoeScore;
        [SerializeField] private int _herAimWasTrueScore;
        [SerializeField] private int _hypeScore;
        [SerializeField] private int _inspireScore;
        [SerializeField] private int _jigOfJugsScore;
        [SerializeField] private int _magicImmunityScore;
        [SerializeField] private int _overwatchScore;
        [SerializeField] private int _protectScore;
        /// <summary>
        /// Two separate weights for the same named ability, each with its own property.
        /// </summary>
        [SerializeField] private int _sacrificeBonesNumericMeleeInferiorityScore;
        [SerializeField] private int _sacrificeBonesStackSizeScore;
        [SerializeField] private int _smokeBombScore;
        [SerializeField] private int _spearwallScore;
        [SerializeField] private int _stoutheartShallStandScore;
        [SerializeField] private int _tangleShoutScore;
        [SerializeField] private int _theCoinInMyHandScore;
        [SerializeField] private int _theDragonsRoarScore;
        [SerializeField] private int _waitScore;
        
        public int BaseScore => _baseScore;
        public int AimScore => _aimScore;
        public int AureliaEternalScore => _aureliaEternalScore;
        public int BombardScore => _bombardScore;
        public int BullRushScore => _bullRushScore;
        public int BurrowScore => _burrowScore;
        public int ChargeEssenceScore => _chargeEssenceScore;
        public int DefendScore => _defendScore;
        public int DrainEssenceScore => _drainEssenceScore;
        public int FaeyFireScore => _faeyFireScore;
        public int FearNoFoeScore => _fearNoFoeScore;
        public int HerAimWasTrueScore => _herAimWasTrueScore;
        public int HypeScore => _hypeScore;
        public int InspireScore => _inspireScore;
        public int JigOfJugsScore => _jigOfJugsScore;
        public int MagicImmunityScore => _magicImmunityScore;
        public int OverwatchScore => _overwatchScore;
        public int ProtectScore => _protectScore;
        public int SacrificeBonesNumericMeleeInferiorityScore => _sacrificeBonesNumericMeleeInferiorityScore;
        public int SacrificeBonesStackSizeScore => _sacrificeBonesStackSizeScore;
        public int SmokeBombScore => _smokeBombScore;
        public int SpearwallScore => _spearwallScore;
        public int StoutheartShallStandScore => _stoutheartShallStandScore;
        public int TangleShoutScore => _tangleShoutScore;
        public int TheCoinInMyHandScore => _theCoinInMyHandScore;
        public int TheDragonsRoarScore => _theDragonsRoarScore;
        public int WaitScore => _waitScore;
    }
}
