/*
 * Plain data holder for placing a building: the entity type to build, its map position and current
 * level, and arrays of local blocking and interaction points.
 */
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    public class BuildingConvertInstruction
    {
        public AdventureMapEntities BuildingToBuild;

        public Vector2Int Position;

        public int CurrentLevel;

        public Vector2Int[] LocalBlockingPoints;

        public Vector2Int[] LocalInteractionPoints;
    }
}
