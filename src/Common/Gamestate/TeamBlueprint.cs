/*
 * Obsolete serializable team setup record with faction, commander, gold and commander count; code
 * using it still builds but gets a warning.
 */
using System;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    [Obsolete]
    public struct TeamBlueprint
    {
        /// <summary>
        /// The index into possible player colors.
        /// </summary>
        public int TeamId;
        public FactionReference Faction;
        public CommanderReference Commander;
        public int Gold;
        public int CommanderCount;
    }
}
