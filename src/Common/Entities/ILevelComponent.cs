using System;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Holds an entity's current level and the definition for each level.
    /// </summary>
    public interface ILevelComponent : IMapEntityComponent, IDisposable
    {
        int Level { get; }

        int MaxLevel { get; }

        MapEntityLevelDefinition GetDefinition(int level);

        /// <summary>
        /// Handlers registered on OnLevelSet receive two ints when a level is set.
        /// </summary>
        void SetLevel(int newLevel);

        Action<int, int> OnLevelSet { get; set; }

        MapEntityLevelDefinition[] LevelUpgrades { get; }
    }
}
