/*
 * Each frame, casts a ray from the main camera through the primary pointer and turns the hit into
 * a map tile. It looks up the region that owns the tile and draws it in blue, optionally with its
 * neighbours and edges and with every other region in white. Subclasses supply the map, the
 * regions, the path search and the text. Pressing the pointer picks the hovered region as a path
 * start, and while that start lives, the path from it to any other hovered region is drawn in
 * green.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    /// <summary>
    /// On-screen readout of the region under the pointer, and of the path to it from a picked region.
    /// </summary>
    public abstract class AbstractRegionDebugger<T> : MonoBehaviour where T : new()
    {
        [SerializeField] protected UITextMesh _text;
        [SerializeField] private bool _showNeighbours = true;
        [SerializeField] private bool _showEdges = true;
        [SerializeField] private bool _showAllRegions;

        [InjectOptional] private ICartographyConverter _converter;
        [InjectOptional] private IInputManager _inputManager;

        /// <summary>
        /// -1 means no region is shown, so the next hovered region rebuilds the whole text.
        /// </summary>
        protected int CurrentRegionId = -1;
        protected Vector2Int CurrentTilePosition = new Vector2Int(-1, -1);
        protected string _bodyText = string.Empty;

        private IRegion<T> _pathStart;

        /// <summary>
        /// Resets all shown state and blanks the text; this class never calls it, so subclasses
        /// decide when a fresh start happens.
        /// </summary>
        protected virtual void Initialize()
        {
            CurrentRegionId = -1;
            CurrentTilePosition = new Vector2Int(-1, -1);
            _bodyText = string.Empty;
            _pathStart = null;
            if (_text != null)
            {
                _text.Text = string.Empty;
            }
        }

        protected abstract void OnDestroy();

        protected abstract Dictionary<int, IRegion<T>> GetAllRegions();

        protected abstract IRegion<T> GetRegion(Vector2Int position);

        protected abstract IEnumerable<RegionPathNode<T>> FindPath(IRegion<T> from, IRegion<T> to, Vector2Int targetPosition);

        protected abstract MapFormat GetMap();

        protected abstract void UpdateDebugText(IRegion<T> region, Vector2Int currentTilePosition);

        private void Update()
        {
            // Both services are optional injections and Camera.main can be null, so the frame is
            // skipped until all three exist.
            if (_converter == null || _inputManager == null || Camera.main == null)
            {
                return;
            }

            var map = GetMap();
            var pointer = _inputManager.Screen.Primary;
            if (map == null || pointer.IsOverUI || !_converter.Raycast(Camera.main.ScreenPointToRay(pointer.Position), out int2 point, out _))
            {
                return;
            }

            var tile = point.ToVector2Int();
            var size = map.Metadata.Size;
            // A hit can lie off the map, e.g. tile (64, 3) on a 64-wide map, since valid x runs 0
            // to 63; such tiles never reach GetRegion.
            if (tile.x < 0 || tile.y < 0 || tile.x >= size.x || tile.y >= size.y)
            {
                return;
            }

            var region = GetRegion(tile);
            if (region == null || region.IsDisposed)
            {
                return;
            }

            if (pointer.BecameActiveThisFrame || (_pathStart != null && _pathStart.IsDisposed))
            {
                // A press makes the hovered region the start; without a press this only clears a
                // disposed start, so FindPath never gets a dead region.
                _pathStart = pointer.BecameActiveThisFrame ? region : null;
            }

            UpdateDebugText(region, tile);

            if (_showAllRegions)
            {
                foreach (var other in GetAllRegions().Values)
                {
                    if (!other.IsDisposed && other.Id != region.Id)
                    {
                        other.Draw(_converter, Color.white);
                    }
                }
            }

            region.Draw(_converter, Color.blue, _showNeighbours, _showEdges);

            if (_pathStart != null && _pathStart.Id != region.Id)
            {
                foreach (var node in FindPath(_pathStart, region, tile))
                {
                    node.Region.Draw(_converter, Color.green);
                }
            }
        }
    }
}
