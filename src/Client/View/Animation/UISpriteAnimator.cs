using System;
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// A sprite animation shown on the UI (e.g. a troop portrait), with its materials replaced
    /// (e.g. a silhouette) and a pixel offset.
    /// </summary>
    public class UISpriteAnimator : AbstractSpriteAnimator
    {
        /// <summary>A material of the figure and the one the UI shows instead.</summary>
        [Serializable]
        public class ReplacementMaterial
        {
        }

        private ReplacementMaterial[] _replacementMaterials = Array.Empty<ReplacementMaterial>();

        public Vector2Int PixelOffset { get; private set; }

        /// <summary>Creates a UI animator of the animation under the parent.</summary>
        public static UISpriteAnimator Instantiate(SpriteAnimation animation, ReplacementMaterial[] replacementMaterials, Transform parent, Vector2Int pixelOffset)
        {
            var gameObject = new GameObject(animation != null ? animation.name : nameof(UISpriteAnimator));
            gameObject.transform.SetParent(parent, false);
            var animator = gameObject.AddComponent<UISpriteAnimator>();
            animator._animation = animation;
            animator._replacementMaterials = replacementMaterials ?? Array.Empty<ReplacementMaterial>();
            animator.PixelOffset = pixelOffset;
            animator.Offset = new Vector3(pixelOffset.x, pixelOffset.y, 0f);
            if (animation != null && animation.Clips.Count > 0)
            {
                animator.Play(animation.Clips[0].Name);
            }
            return animator;
        }
    }
}
