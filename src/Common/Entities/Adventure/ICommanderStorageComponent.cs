using System;
using SongsOfConquest;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Similar to the marketplace (i.e. you can not upgrade, remove, or destroy a commander once it is in storage), but this only stores commanders.
    /// 
    /// Added to allow the ability to temporarily store commanders in competitive mode.
    /// </summary>
    public interface ICommanderStorageComponent : IMapEntityComponent, IDisposable
    {
        /// <summary>
        /// HasStoredCommander tells whether StoredCommanderId is in use.
        /// </summary>
        int StoredCommanderId { get; set; }
        bool HasStoredCommander { get; }

        /// <summary>
        /// Raised with an int when the stored commander changes.
        /// </summary>
        Action<int> OnCommanderChange { get; set; }
    }
}
