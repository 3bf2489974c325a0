/*
 * Stores a unit's sound keys and sound types as serialized fields and hands each one out unchanged
 * through read-only IAudioUnitDefinition properties, so nothing at runtime can change them.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Audio
{
    /// <summary>The sound keys of a unit, set in the editor and loaded by path.</summary>
    [CreateAssetMenu(menuName = "Definitions/AudioUnitDefinition")]
    public class AudioUnitDefinition : ScriptableObject, IAudioUnitDefinition
    {
        [SerializeField] private string _hit;
        [SerializeField] private string _death;
        [SerializeField] private string _meleeAttack;
        [SerializeField] private string _killingBlowMeleeAttack;
        [SerializeField] private string _rangedAttack;
        [SerializeField] private string _killingShotRangedAttack;
        [SerializeField] private string _getsTurn;
        [SerializeField] private string _movementStartedKey;
        [SerializeField] private string _movementStoppedKey;
        /// <summary>
        /// GetImpactSoundKey joins this with an attacker's weapon type into a key of the form
        /// Impact_&lt;weapon&gt;_&lt;body&gt;.
        /// </summary>
        [SerializeField] private BodySoundType _bodyType;
        /// <summary>
        /// A weapon of None makes GetImpactSoundKey return null, so ranged hits by this unit play
        /// no impact sound.
        /// </summary>
        [SerializeField] private AttackSoundType _rangedWeapon;
        /// <summary>
        /// Used instead of the ranged weapon for every damage type except DamageType.Ranged.
        /// </summary>
        [SerializeField] private AttackSoundType _meleeWeapon;
        [SerializeField] private string _ready;

        public string Hit => _hit;
        public string Death => _death;
        public string MeleeAttack => _meleeAttack;
        public string KillingBlowMeleeAttack => _killingBlowMeleeAttack;
        public string RangedAttack => _rangedAttack;
        public string KillingShotRangedAttack => _killingShotRangedAttack;
        public string GetsTurn => _getsTurn;
        public string MovementStartedKey => _movementStartedKey;
        public string MovementStoppedKey => _movementStoppedKey;
        public BodySoundType BodyType => _bodyType;
        public AttackSoundType RangedWeapon => _rangedWeapon;
        public AttackSoundType MeleeWeapon => _meleeWeapon;
        public string Ready => _ready;
    }
}
