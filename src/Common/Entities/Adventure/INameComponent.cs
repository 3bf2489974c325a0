using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Holds the standard name key of an entity.
    /// </summary>
    public interface INameComponent : IMapEntityComponent, IDisposable
    {
		/// <summary>
		/// Name key that is used to get the standard text for this entity. NOT usable for components that are overridden by other components.
		/// When displaying a name, the GetNameKey method should be used.
		/// </summary>
		string NameKey { get; set; }
    }
}
