using Fennelia.Networking;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Data describing what remains after a hostile is defeated.
    /// </summary>
    public interface IGhostComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Indicates whether the remains should be handled via destroy or the <see cref="IAttackableComponent"/>s own conquest script
        /// </summary>
        bool DestroyInstantly { get; }

        /// <summary>
        /// Instantates a ghost (residual spirits) to signal that a hostile was defeated here.
        /// </summary>
        void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat);
    }
}
