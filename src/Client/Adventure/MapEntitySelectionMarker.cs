/*
 * Positions the four corners of the selection frame around a selected map entity. It works either
 * from the entity view's bounds or, when there is no view, from the grid cells the entity's
 * footprint blocks. The bounds path centers the container on the bounds and sizes the frame from
 * them and the footprint depth. The grid path places each corner in world space at an extreme
 * footprint cell. The cartography converter is field-injected, so the marker must be created
 * through the container before Show is called.
 */
using DG.Tweening;
using Fennelia.Cartography;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class MapEntitySelectionMarker : MonoBehaviour
    {
        [SerializeField]
        private Transform _containerTransform;
        [SerializeField]
        private Transform _bottomLeftMarker;
        [SerializeField]
        private Transform _topLeftMarker;
        [SerializeField]
        private Transform _topRightMarker;
        [SerializeField]
        private Transform _bottomRightMarker;

        [Inject]
        private ICartographyConverter _converter;

        public void Show(Vector2Int position, Vector2Int[] localBlockingPoints, Bounds bounds)
        {
            _containerTransform.gameObject.SetActive(true);
            // After sorting by y, the last element holds the deepest footprint row.
            localBlockingPoints.Sort((a, b) => a.y.CompareTo(b.y));

            // The height comes from the grid point of the entity's position, not from the bounds.
            _containerTransform.position = new Vector3(bounds.center.x, _converter.PointToWorld(position.ToInt2(), -1).y, bounds.center.z);

            // This is one more than the deepest row offset, so rows 0 to 2 give 3. Last throws on
            // an empty footprint.
            int deepesetBlockingPoint = localBlockingPoints.Last().y + 1;

            PositionMarkers(bounds, deepesetBlockingPoint);

            // The frame grows from 95% to full size in 0.1 s, with no looping pulse afterwards.
            _containerTransform.localScale = Vector3.one * 0.95f;
            _containerTransform.DOScale(1f, 0.1f);
        }

        public void Show(Vector2Int position, Vector2Int[] localBlockingPoints)
        {
            _containerTransform.gameObject.SetActive(true);
            _containerTransform.position = _converter.PointToWorld(position.ToInt2(), -1);

            // Each tracker starts at the opposite extreme so the first cell passes all four tests.
            Vector2Int minModelFront = new Vector2Int(int.MaxValue, int.MaxValue);
            Vector2Int minModelRear = new Vector2Int(int.MaxValue, int.MinValue);
            Vector2Int maxModelFront = new Vector2Int(int.MinValue, int.MaxValue);
            Vector2Int maxModelRear = new Vector2Int(int.MinValue, int.MinValue);

            foreach (var localPos in localBlockingPoints.Select(x => position + x))
            {
                // A cell replaces a corner only if it lies at least as far out on both axes. At
                // position (0,0), cells (0,0), (1,0), (0,1) and (1,1) give the corners (0,0),
                // (0,1), (1,0) and (1,1).
                if (localPos.x <= minModelFront.x && localPos.y <= minModelFront.y)
                {
                    minModelFront = localPos;
                }
                if (localPos.x <= minModelRear.x && localPos.y >= minModelRear.y)
                {
                    minModelRear = localPos;
                }
                if (localPos.x >= maxModelFront.x && localPos.y <= maxModelFront.y)
                {
                    maxModelFront = localPos;
                }
                if (localPos.x >= maxModelRear.x && localPos.y >= maxModelRear.y)
                {
                    maxModelRear = localPos;
                }
            }

            // Each corner is raised 0.1 above the grid height.
            float offset = 0.1f;
            var bl = _converter.PointToWorld(minModelFront.ToInt2(), -1);
            bl.y += offset;
            var tl = _converter.PointToWorld(minModelRear.ToInt2(), -1);
            tl.y += offset;
            var br = _converter.PointToWorld(maxModelFront.ToInt2(), -1);
            br.y += offset;
            var tr = _converter.PointToWorld(maxModelRear.ToInt2(), -1);
            tr.y += offset;

            // Each corner is pushed half a cell outward so the frame wraps the outer edges of the
            // cells.
            _bottomLeftMarker.position = bl + new Unity.Mathematics.float3(-0.5f, 0, -0.5f);
            _topLeftMarker.position = tl + new Unity.Mathematics.float3(-0.5f, 0, 0.5f);
            _bottomRightMarker.position = br + new Unity.Mathematics.float3(0.5f, 0, -0.5f);
            _topRightMarker.position = tr + new Unity.Mathematics.float3(0.5f, 0, 0.5f);
        }

        private void PositionMarkers(Bounds bounds, int deepestBlockingPoint)
        {
            // The bottom corners sit half the bounds size from the center in x and z, and 1% of
            // the bounds' height up.
            _bottomLeftMarker.localPosition = Vector3.Scale(new Vector3(-0.5f, 0.01f, -0.5f), bounds.size);
            _bottomRightMarker.localPosition = Vector3.Scale(new Vector3(0.5f, 0.01f, -0.5f), bounds.size);

            // The top corners use the footprint depth instead of the bounds depth. For example, a
            // depth of 3 puts them 1.5 ahead of the center.
            Vector3 widthScaleMarker = new Vector3(bounds.size.x, bounds.size.y, deepestBlockingPoint);
            _topLeftMarker.localPosition = Vector3.Scale(new Vector3(-0.5f, 0.01f, 0.5f), widthScaleMarker);
            _topRightMarker.localPosition = Vector3.Scale(new Vector3(0.5f, 0.01f, 0.5f), widthScaleMarker);
        }

        public void Deactivate()
        {
            _containerTransform.gameObject.SetActive(false);
        }
    }
}
