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
        /// The impact sound of the attacker's weapon (ranged for ranged damage) on the armor, or null.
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
