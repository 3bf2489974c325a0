using System;

namespace SongsOfConquest.LevelEditor
{
    /// <summary>
    /// A building chosen in the level editor, by its blueprint.
    /// </summary>
    [Serializable]
    public struct BuildingReference
    {
        public AdventureMapEntities Building;

        public BuildingReference(AdventureMapEntities building)
        {
            Building = building;
        }
    }
}
