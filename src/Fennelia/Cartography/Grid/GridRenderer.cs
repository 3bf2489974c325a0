/*
 * Mirrors the grid provider's per-tile GridEntry values into a dictionary keyed by map point. The
 * provider's events only set state: OnReload requests a full reload and OnPositionChanged queues
 * points in a dirty set, and Render does the fetching later. A pending reload clears everything
 * and refetches every point within the converter's WorldSize; otherwise only the queued points are
 * refetched. After Dispose the handlers are detached and Render does nothing.
 */
using System.Collections.Generic;
using Fennelia.Cartography.Effects;
using Unity.Mathematics;

namespace Fennelia.Cartography.Grid
{
    /// <summary>
    /// Keeps the grid overlay's entries in step with its provider; nothing is drawn.
    /// </summary>
    public class GridRenderer : ICartographyGridRenderer
    {
        private readonly GridSettings _settings;
        private readonly ICartographyGridProvider _provider;
        private readonly ICartographyConverter _converter;
        private readonly IEffectCamera _decalsCamera;
        private readonly IEffectCamera _lightmapCamera;

        private readonly Dictionary<int2, GridEntry> _entries = new Dictionary<int2, GridEntry>();
        private readonly HashSet<int2> _dirty = new HashSet<int2>();
        /// <summary>
        /// Starts true so the first Render fills every entry.
        /// </summary>
        private bool _reloadRequested = true;
        private bool _disposed;

        public GridRenderer(GridSettings settings, ICartographyGridProvider provider, ICartographyConverter converter,
                            IEffectCamera decalsCamera, IEffectCamera lightmapCamera)
        {
            _settings = settings;
            _provider = provider;
            _converter = converter;
            _decalsCamera = decalsCamera;
            _lightmapCamera = lightmapCamera;

            _provider.OnReload += HandleReload;
            _provider.OnPositionChanged += HandlePositionChanged;
        }

        /// <summary>
        /// Null settings count as enabled.
        /// </summary>
        public bool Enabled => _settings == null || _settings.Enabled;

        public void Render()
        {
            if (_disposed || !Enabled)
            {
                return;
            }

            if (_reloadRequested)
            {
                _reloadRequested = false;
                // Queued points are dropped because the full pass below refetches them anyway.
                _dirty.Clear();
                _entries.Clear();
                // Points run from zero to WorldSize minus one, with no Offset added; a size of (3,
                // 2) makes six GetGrid calls.
                var size = _converter.WorldSize;
                for (var y = 0; y < size.y; y++)
                {
                    for (var x = 0; x < size.x; x++)
                    {
                        Refresh(new int2(x, y));
                    }
                }

                return;
            }

            foreach (var point in _dirty)
            {
                Refresh(point);
            }

            _dirty.Clear();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _provider.OnReload -= HandleReload;
            _provider.OnPositionChanged -= HandlePositionChanged;
            _entries.Clear();
            _dirty.Clear();
        }

        private void Refresh(int2 point)
        {
            _entries[point] = _provider.GetGrid(point);
        }

        private void HandleReload() => _reloadRequested = true;

        private void HandlePositionChanged(int2[] points)
        {
            // A null array is ignored, and duplicate points collapse in the set, so each point is
            // refetched once per Render.
            if (points == null)
            {
                return;
            }

            foreach (var point in points)
            {
                _dirty.Add(point);
            }
        }
    }
}
