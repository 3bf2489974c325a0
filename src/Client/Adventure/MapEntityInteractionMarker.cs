/*
 * Shows four corner markers around a hovered or targeted map object, colored by whether it can be
 * reached, and animates them with DOTween. For a commander the corners form a fixed square whose
 * size depends on team. For other map entities the corners are fitted to the view's rendered
 * bounds and the depth of its blocking footprint. Both show paths pop the container from 40% to
 * full scale, then pulse it endlessly until Hide kills the tweens and resets the scale. Awake must
 * run before the show methods, since it caches the sprite renderers and layer ids they read.
 */
using DG.Tweening;
using SongsOfConquest.Common.Constants;
using SongsOfConquest.Client.Entities;
using System.Linq;
using UnityEngine;
using Fennelia.Selection;
using Unity.Mathematics;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class MapEntityInteractionMarker : MonoBehaviour
    {
        /// <summary>
        /// These are static and filled in by Awake; they are -1 before that.
        /// </summary>
        private static int _decalsLayer = -1;
        private static int _lightMapLayer = -1;
        private static int _lightMapGroundLayer = -1;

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

        /// <summary>
        /// This is field-injected and only PositionMarkers reads it.
        /// </summary>
        [Inject]
        private IMapEntityViewManager _mapEntityViewManager;

        private SpriteRenderer[] _spriteRenderers;

        private void Awake()
        {
            // The renderers are cached once, so sprites added under the container later are not
            // recolored.
            _spriteRenderers = _containerTransform.GetComponentsInChildren<SpriteRenderer>();
            _decalsLayer = LayerMask.NameToLayer("Decals");
            _lightMapLayer = LayerMask.NameToLayer("Lightmap");
            _lightMapGroundLayer = LayerMask.NameToLayer("LightmapGround");
        }

        public void ShowCommander(float3 position, bool isReachable, bool isSameTeam)
        {
            _containerTransform.gameObject.SetActive(true);
            // The container is lifted 0.01 above the given position so the markers sit just over
            // the ground.
            _containerTransform.position = position;
            _containerTransform.position += Vector3.up * 0.01f;

            // Own-team commanders get a 1x1 square with corners at ±0.5. Others get a 3x3 square
            // with corners at ±1.5.
            float offset = isSameTeam ? 0.5f : 1.5f;
            _bottomLeftMarker.localPosition = new Vector3(-offset, 0.01f, -offset);
            _bottomRightMarker.localPosition = new Vector3(offset, 0.01f, -offset);
            _topLeftMarker.localPosition = new Vector3(-offset, 0.01f, offset);
            _topRightMarker.localPosition = new Vector3(offset, 0.01f, offset);

            Color pathColor = isReachable ? SongsOfConquest.Common.Constants.Adventure.SelectionAndPathActiveColor : SongsOfConquest.Common.Constants.Adventure.SelectionAndPathInactiveColor;
            SetSpriteColor(pathColor);

            // The container grows from 40% to 100% in 0.1 s. When that finishes, an endless yoyo
            // pulse scales x to 1.05 and y to 1.1 over 0.75 s each way.
            _containerTransform.localScale = Vector3.one * 0.4f;
            _containerTransform.DOScale(1f, 0.1f).OnComplete(() =>
            {
                _containerTransform.DOScale(new Vector3(1.05f, 1.1f, 1), 0.75f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
            });
        }

        public void ShowMapEntity(Vector2Int[] localBlockingPoints, bool isReachable, int mapEntityId)
        {
            _containerTransform.gameObject.SetActive(true);
            // This is the largest row offset in the footprint. Linq Max throws on an empty array,
            // so the footprint needs at least one point.
            int deepestBlockingPoint = localBlockingPoints.Max(x => x.y);
            // If the entity has no view, the markers keep their previous positions but are still
            // colored and animated.
            PositionMarkers(mapEntityId, deepestBlockingPoint);

            Color pathColor = isReachable ? SongsOfConquest.Common.Constants.Adventure.SelectionAndPathActiveColor : SongsOfConquest.Common.Constants.Adventure.SelectionAndPathInactiveColor;
            SetSpriteColor(pathColor);

            _containerTransform.localScale = Vector3.one * 0.4f;
            _containerTransform.DOScale(1f, 0.1f).OnComplete(() =>
            {
                _containerTransform.DOScale(new Vector3(1.05f, 1.1f, 1), 0.75f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
            });
        }

        private void PositionMarkers(int mapEntityId, int deepestBlockingPoint)
        {
            if (_mapEntityViewManager.HasView(mapEntityId))
            {
                IMapEntityView entityView = _mapEntityViewManager.GetView(mapEntityId);
                Bounds bounds = new Bounds(entityView.WorldPosition, Vector3.zero);
                // All renderers are used here, not only sprites. Anything under a
                // SelectableIgnoreBehavior is skipped, as are the decal and lightmap layers.
                foreach (Renderer renderer in entityView.gameObject.GetComponentsInChildren<Renderer>(false))
                {

                    if (renderer.GetComponentInParent<SelectableIgnoreBehavior>() == null && renderer.gameObject.layer != _decalsLayer && renderer.gameObject.layer != _lightMapLayer && renderer.gameObject.layer != _lightMapGroundLayer)
                    {
                        bounds.Encapsulate(renderer.bounds);
                    }
                }
                // Each axis is clamped to at least 1 unit, so tiny or empty bounds still give a
                // visible frame.
                bounds.size = new Vector3(Mathf.Max(1f, bounds.size.x), Mathf.Max(1f, bounds.size.y), Mathf.Max(1f, bounds.size.z));
                // The container is centered on the bounds in x, but takes the view's own height
                // and sits 0.5 forward of the view's z.
                _containerTransform.position = new Vector3(bounds.center.x, entityView.WorldPosition.y, entityView.WorldPosition.z + 0.5f);
                // A z scale of 1 places the bottom corners 0.5 behind the container, which is at
                // the view's z.
                Vector3 halfWidthScaleMarker = new Vector3(bounds.size.x, 0, 1);
                _bottomLeftMarker.localPosition = Vector3.Scale(new Vector3(-0.5f, 0.01f, -0.5f), halfWidthScaleMarker);
                _bottomRightMarker.localPosition = Vector3.Scale(new Vector3(0.5f, 0.01f, -0.5f), halfWidthScaleMarker);

                // The top corners sit (deepest+1)/2 ahead of the container. With a deepest row of
                // 2 and a width of 3, they start at (±1.5, 1.5).
                Vector3 widthScaleMarker = new Vector3(bounds.size.x, 0, deepestBlockingPoint + 1);
                _topLeftMarker.localPosition = Vector3.Scale(new Vector3(-0.5f, 0.01f, 0.5f), widthScaleMarker);
                _topRightMarker.localPosition = Vector3.Scale(new Vector3(0.5f, 0.01f, 0.5f), widthScaleMarker);
                // Front and back pairs spread 0.1 further per footprint row. With a deepest row of
                // 2, the bottom z becomes -0.7 and the top z becomes 1.7.
                float offset = 0.1f * deepestBlockingPoint;
                _bottomLeftMarker.localPosition += Vector3.back * offset;
                _bottomRightMarker.localPosition += Vector3.back * offset;
                _topLeftMarker.localPosition += Vector3.forward * offset;
                _topRightMarker.localPosition += Vector3.forward * offset;
            }
            else
            {
                Debug.LogWarning("Trying to set map entity interaction markers on map entity without a view. Id: " + mapEntityId);
            }
        }

        private void SetSpriteColor(Color color)
        {
            foreach (SpriteRenderer renderer in _spriteRenderers)
            {
                renderer.color = color;
            }
        }

        public void Hide()
        {
            // The scale is reset so the next show starts from a known size. DOKill stops both the
            // pop-in and the looping pulse before its completion callback can run.
            _containerTransform.localScale = Vector3.one;
            _containerTransform.DOKill();
            _containerTransform.gameObject.SetActive(false);
        }
    }
}
