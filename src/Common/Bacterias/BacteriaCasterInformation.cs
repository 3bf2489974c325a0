/*
 * Serializable pair of caster values; as a struct, a default instance has ScalingLevel and
 * SpellDamagePowerPercent both at zero.
 */
using System;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public struct BacteriaCasterInformation
    {
        public int ScalingLevel;
        public int SpellDamagePowerPercent;
    }
}
