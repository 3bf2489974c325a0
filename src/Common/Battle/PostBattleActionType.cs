/*
 * Serializable kind of post-battle action; DisableIsGuardedComponent is 0 and therefore the
 * default.
 */
using System;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public enum PostBattleActionType
    {
        DisableIsGuardedComponent,
        ForceInteract,
    }
}
