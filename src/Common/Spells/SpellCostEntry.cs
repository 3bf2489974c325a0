/*
 * Serializable cost line: an amount of one essence type.
 */
using System;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Spells
{
    [Serializable]
    public struct SpellCostEntry
    {
        public EssenceType Type;
        public int Amount;
    }
}
