/*
 * Three distinct commander states, with the other five names as aliases; for example Escaping
 * equals Dead, both 1.
 */
using System;

namespace SongsOfConquest.Common.Gamestate.Commander {
    [Serializable]
    public enum CommanderInternalState
    {
        Default = 0,
        Dead = 1,
        Hidden = 2,
        AtMap = Default,
        Active = Default,
        Invisible = Hidden,
        Normal = Default,
        Escaping = Dead,
    }
}
