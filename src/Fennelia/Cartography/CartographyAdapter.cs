/*
 * Presents a map manager through the ICartographyProvider interface. Each per-cell getter and
 * setter forwards to the map manager: point overloads first convert int2 to Vector2Int, and index
 * overloads pass the flat index unchanged. Initialize subscribes to the provider's map-replaced
 * event and the map's change event and re-raises them as OnReload and OnPositionChanged, with
 * positions converted to int2. Dispose removes exactly those two handlers, so each Initialize
 * should be matched by one Dispose. The entity cache is read only by GetAllowBrushes.
 */
using System;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using Unity.Mathematics;

namespace Fennelia.Cartography
{
    public class CartographyAdapter : ICartographyProvider, Zenject.IInitializable, IDisposable
    {
        private readonly IMapManager _map;

        private readonly IMapProvider _provider;
        private readonly IMapEntityMapCache _cache;
        private UnityEngine.RectInt _playableRect;

        /// <summary>
        /// Raised through SafeInvoke whenever the map provider reports that its map was replaced.
        /// </summary>
        public Action OnReload { get; set; }
        /// <summary>
        /// Receives the changed cells as int2 values, in the same order the map manager reported
        /// them.
        /// </summary>
        public Action<int2[]> OnPositionChanged { get; set; }

        [Zenject.Inject]
        public CartographyAdapter(IMapManager map, IMapProvider provider, IMapEntityMapCache cache)
        {
            _map = map;
            _provider = provider;
            _cache = cache;
        }

        public void Initialize()
        {
            // Handlers are attached here rather than in the constructor, so nothing is relayed
            // until the container calls Initialize.
            _provider.OnMapReplaced += HandleMapReplaced;
            _map.OnChanged += HandlePositionChanged;
        }

        public void Dispose()
        {
            _provider.OnMapReplaced -= HandleMapReplaced;
            _map.OnChanged -= HandlePositionChanged;
        }
        
        private void HandleMapReplaced() => OnReload.SafeInvoke();
        private void HandlePositionChanged(UnityEngine.Vector2Int[] positions)
        {
            // Copies the positions element by element into a new int2 array. For example, [(3,4),
            // (5,6)] becomes [int2(3,4), int2(5,6)].
            var converted = new int2[positions.Length];
            for (int i = 0; i < converted.Length; i++)
            {
                var position = positions[i];
                converted[i] = new int2(position.x, position.y);
            }
            // The conversion runs even when no one is subscribed, because the null check happens
            // only at the invoke.
            OnPositionChanged?.Invoke(converted);
        }

        public int Width => _map.Width;
        public int Height => _map.Height;

        /// <summary>
        /// The point and index overloads address the same cells, so callers can use whichever form
        /// they already have.
        /// </summary>
        public byte GetTheme(int2 point) => _map.GetTheme(point.ToVector2Int());
        public byte GetTheme(int index) => _map.GetTheme(index);
        public void SetTheme(int2 point, byte value) => _map.SetTheme(point.ToVector2Int(), value);
        public byte GetType(int2 point) => _map.GetType(point.ToVector2Int());
        public byte GetType(int index) => _map.GetType(index);
        public void SetType(int2 point, byte value) => _map.SetType(point.ToVector2Int(), value);
        public byte GetCustomType(int2 point) => _map.GetCustomType(point.ToVector2Int());
        public byte GetCustomType(int index) => _map.GetCustomType(index);
        public void SetCustomType(int2 point, byte value) => _map.SetCustomType(point.ToVector2Int(), value);
        public byte GetElevation(int2 point) => _map.GetElevation(point.ToVector2Int());
        public byte GetElevation(int index) => _map.GetElevation(index);
        public void SetElevation(int2 point, byte value) => _map.SetElevation(point.ToVector2Int(), value);
        public byte GetDecoration(int2 point) => _map.GetDecoration(point.ToVector2Int());
        public byte GetDecoration(int index) => _map.GetDecoration(index);
        public void SetDecoration(int2 point, byte value) => _map.SetDecoration(point.ToVector2Int(), value);
        public byte GetEffect(int2 point) => _map.GetEffect(point.ToVector2Int());
        public byte GetEffect(int index) => _map.GetEffect(index);
        public void SetEffect(int2 point, byte value) => _map.SetEffect(point.ToVector2Int(), value);
        public byte GetWater(int2 point) => _map.GetWater(point.ToVector2Int());
        public byte GetWater(int index) => _map.GetWater(index);
        public void SetWater(int2 point, byte value) => _map.SetWater(point.ToVector2Int(), value);

        public byte GetStandaloneDecoration(int2 point) => _map.GetStandaloneDecoration(point.ToVector2Int());
        public byte GetStandaloneDecoration(int index) => _map.GetStandaloneDecoration(index);
        public void SetStandaloneDecoration(int2 point, byte value) => _map.SetStandaloneDecoration(point.ToVector2Int(), value);
        public byte GetVariation(int2 point) => _map.GetVariation(point.ToVector2Int());
        public byte GetVariation(int index) => _map.GetVariation(index);
        public void SetVariation(int2 point, byte value) => _map.SetVariation(point.ToVector2Int(), value);
        public byte GetRoad(int2 point) => _map.GetRoad(point.ToVector2Int());
        public byte GetRoad(int index) => _map.GetRoad(index);
        public void SetRoad(int2 point, byte value) => _map.SetRoad(point.ToVector2Int(), value);
        public byte GetBridge(int2 point) => _map.GetBridge(point.ToVector2Int());
        public byte GetBridge(int index) => _map.GetBridge(index);
        public void SetBridge(int2 point, byte value) => _map.SetBridge(point.ToVector2Int(), value);
        /// <summary>
        /// Tint color maps to the map manager's GetColor and SetColor methods, not to methods with
        /// Tint in their name.
        /// </summary>
        public float3 GetTintColor(int2 point) => _map.GetColor(point.ToVector2Int());
        public float3 GetTintColor(int index) => _map.GetColor(index);
        public void SetTintColor(int2 point, float3 value) => _map.SetColor(point.ToVector2Int(), value);
        public int GetColorIndex(int2 point) => _map.GetColorIndex();
        public int GetColorIndex(int index) => _map.GetColorIndex();
        public void SetColorIndex(int2 point, int value) => _map.SetColorIndex(value);

        /// <summary>
        /// Returns true when there is no cache. Otherwise it converts the flat index to a point
        /// using the provider's current map, fetched on each call, and allows brushes only when the
        /// cached value is below positive infinity. For example, a value of 2.5 allows brushes,
        /// while float.PositiveInfinity blocks them.
        /// </summary>
        public bool GetAllowBrushes(int index) => _cache == null || _cache.GetValue(_provider.GetMap().IndexToPoint(index)) < float.PositiveInfinity;
        public int2 GetSeedOffset() => _map.GetSeedOffset();
    }
}
