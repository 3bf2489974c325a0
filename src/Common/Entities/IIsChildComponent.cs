using System;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Links this entity to a parent entity on the map.
    /// </summary>
    public interface IIsChildComponent : IMapEntityComponent, IDisposable
    {
        /// <summary>
        /// The Id of the parent entity that this child is connected to.
        /// </summary>
        int ParentEntityId { get; }

        /// <summary>
        /// Determines in which radius to reveal the mistwalker when the parent entity is visited.
        /// </summary>
        int ViewRadius { get; }
    }
}
