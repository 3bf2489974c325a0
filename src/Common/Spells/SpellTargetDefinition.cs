/*
 * A serializable spell target made of its kind, an Id that defaults to -1, and a grid position.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    [Serializable]
    public class SpellTargetDefinition
    {
        public enum Type
        {
            Troop,
            Commander,
            Tile,
            RandomNeighbour,
            MapEntity,
            Invalid = 8
        }

        public Type TargetType;
        public int Id = -1;
        public Vector2Int Position;
    }
}
