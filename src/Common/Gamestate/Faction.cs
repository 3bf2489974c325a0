/*
 * A serializable integer reference to a faction, with conversion to FactionTypes, and a field
 * attribute carrying three display flags.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public struct FactionReference
    {
        public int FactionIndex;

        public FactionReference(FactionTypes faction)
        {
            FactionIndex = (int)faction;
        }

        public FactionReference(int factionIndex)
        {
            FactionIndex = factionIndex;
        }

        public FactionTypes GetAsType()
        {
            // Any negative index maps to FactionTypes.MAX. Other values are cast as they are, so a
            // value past the defined members comes back as an undefined enum value.
            return FactionIndex < 0 ? FactionTypes.MAX : (FactionTypes)FactionIndex;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class FactionReferenceAttribute : Attribute
    {
        public bool ShowNone = false;
        public bool ShowRandom = true;
        public bool ShowNeutral = true;
    }
}
