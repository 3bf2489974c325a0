/*
 * Serializable kind of a battle map entity. The explicit 3 and 4 match the implicit sequence, with
 * Invalid at 0 as the default.
 */
using System;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public enum MapEntityType
    {
        Invalid,
        Attackable,
        Dangerous,
        FriendlyGate = 3,
        EnemyGate = 4,
    }
}
