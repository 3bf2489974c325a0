using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>The animations of a sprite figure, by name.</summary>
    [CreateAssetMenu(menuName = "Animation/SpriteAnimation")]
    public class SpriteAnimation : ScriptableObject
    {
        [SerializeField] private List<SpriteAnimationClip> _clips = new List<SpriteAnimationClip>();

        public IReadOnlyList<SpriteAnimationClip> Clips => _clips;

        /// <summary>The clip of the name; null when there is none.</summary>
        public SpriteAnimationClip Get(string clipName)
        {
            foreach (var clip in _clips)
            {
                if (clip != null && clip.Name == clipName)
                {
                    return clip;
                }
            }
            return null;
        }
    }
}
