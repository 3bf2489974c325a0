/*
 * Exposes a SpriteRenderer as a raycast target, posed by its transform and shaped by a mesh built
 * from its current sprite.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public class SpriteRendererObjectRaycasterTarget : IObjectRaycasterTarget
    {
        public string name { get; private set; }
        
        public Vector3 position => _spriteRenderer.transform.position;
        public Quaternion rotation => _spriteRenderer.transform.rotation;

        private SpriteRenderer _spriteRenderer;

        private bool _isValid;

        public SpriteRendererObjectRaycasterTarget(SpriteRenderer spriteRenderer)
        {
            // Requires a non-null sprite; ObjectRaycasterBehavior.Refresh skips renderers without
            // one.
            name = spriteRenderer.sprite.name;
            _spriteRenderer = spriteRenderer;
            _isValid = true;
        }
        
        public Vector3 scale
        {
            get
            {
                var spriteTransformLocalScale = _spriteRenderer.transform.localScale;
                // flipX mirrors the rendering without changing the transform, so the x scale is
                // negated to mirror the mesh to match.
                if (_spriteRenderer.flipX)
                {
                    spriteTransformLocalScale.x = -spriteTransformLocalScale.x;
                }
                return spriteTransformLocalScale;
            }
        }

        public bool isValid => _isValid && _spriteRenderer != null && _spriteRenderer.transform != null;

        public void Clear()
        {
            _isValid = false;
        }

        public Mesh GenerateMesh()
        {
            // Reads the sprite at cast time, so a sprite swapped after Refresh is still used.
            return ObjectRaycaster.SpriteToMesh(_spriteRenderer.sprite);
        }
    }
}
