using SongsOfConquest.Client.Audio;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Picks the impact sound of a hit from the attacker's weapon and the target's body.
    /// </summary>
    public static class AudioUnitDefinitionExtensions
    {
        /// <summary>
        /// The attacker's ranged weapon is used for ranged damage and its melee weapon otherwise;
        /// e.g. a slashing melee attacker hitting plate armor gives "Impact_Slashing_PlateArmor".
        /// An attacker without a sound for that weapon gives null, so nothing is played.
        /// </summary>
        public static string GetImpactSoundKey(this IAudioUnitDefinition attacker, IAudioUnitDefinition target, DamageType damageType)
        {
            if (attacker == null || target == null)
            {
                return null;
            }

            AttackSoundType weapon = damageType == DamageType.Ranged ? attacker.RangedWeapon : attacker.MeleeWeapon;
            if (weapon == AttackSoundType.None)
            {
                return null;
            }

            return "Impact_" + weapon + "_" + target.BodyType;
        }
    }
}
