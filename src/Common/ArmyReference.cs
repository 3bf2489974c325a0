/*
 * A serializable army: a faction number, a commander reference and an array of troop references.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common
{
    [Serializable]
    public struct ArmyReference
    {
        public int Faction;

        public CommanderReference Commander;

        public TroopReference[] Troops;
    }
}
