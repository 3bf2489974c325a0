using System;
using System.Collections.Generic;
using SongsOfConquest;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Holds an entity's wall level and its wall pieces.
    /// </summary>
    public interface IWallsComponent: IMapEntityComponent, IDisposable
    {
        int Level { get; }

        /// <summary>
        /// Level and MaxLevel match the members of ILevelComponent, but this interface does not
        /// inherit from it.
        /// </summary>
        int MaxLevel { get; }

        /// <summary>
        /// Defines whether the provided wall configuration is complete in the sense that walls can not be added anymore.
        /// This is for example used to not allow building two gates next to each other.
        /// </summary>
        bool PreventWallConstruction { get; set; }

        MapEntityLevelDefinition GetDefinition(int level);

        void SetLevel(int newLevel);

        /// <summary>
        /// Handlers receive two ints when the wall level is set.
        /// </summary>
        Action<int, int> OnLevelSet { get; set; }

        IEnumerable<CommonWallsComponent.WallEntityDefinition> GetWallEntities();
    }
}
