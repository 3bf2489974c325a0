/*
 * Zenject factory that builds a map entity view from an entity id, blueprint id and grid point.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Entities {
    public interface IMapEntityViewFactory : IFactory<int, ushort, Vector2Int, IMapEntityView> {
    }
    
    public class MapEntityViewFactory : PlaceholderFactory<int, ushort, Vector2Int, IMapEntityView>, IMapEntityViewFactory {
    }
}
