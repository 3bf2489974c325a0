/*
 * Exposes a sprite animator as a raycast target: its pose comes from DefaultSpriteTransform, and
 * its shape is built from CollisionSprite through ObjectRaycaster.SpriteToMesh.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public class SpriteAnimatorObjectRaycasterTarget : IObjectRaycasterTarget
    {
        public string name { get; private set; }
        
        public Vector3 position => _spriteAnimator.DefaultSpriteTransform.position;
        public Quaternion rotation => _spriteAnimator.DefaultSpriteTransform.rotation;

        private Animation.ISpriteAnimator _spriteAnimator;

        private bool _isValid;

        public Vector3 scale
        {
            get
            {
                var spriteTransformLocalScale = _spriteAnimator.DefaultSpriteTransform.localScale;
                // When FlipX is set, x is negated so the collision mesh is mirrored; a local scale
                // of (2, 1, 1) becomes (-2, 1, 1).
                if (_spriteAnimator.FlipX)
                {
                    spriteTransformLocalScale.x = -spriteTransformLocalScale.x;
                }
                return spriteTransformLocalScale;
            }
        }

        /// <summary>
        /// False after Clear, or once the sprite transform is destroyed or unset.
        /// </summary>
        public bool isValid => _isValid && _spriteAnimator.DefaultSpriteTransform != null;

        public SpriteAnimatorObjectRaycasterTarget(Animation.ISpriteAnimator spriteAnimator)
        {
            name = spriteAnimator.Name;
            _spriteAnimator = spriteAnimator;
            _isValid = true;
        }

        public void Clear()
        {
            _isValid = false;
        }

        public Mesh GenerateMesh()
        {
            // A null CollisionSprite yields a null mesh, which the caller skips.
            return ObjectRaycaster.SpriteToMesh(_spriteAnimator.CollisionSprite);
        }
    }
}
