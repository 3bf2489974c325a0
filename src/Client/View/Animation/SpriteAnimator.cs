namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// The sprite animator of world figures (troops, commanders). Generate prepares it before its
    /// first clip.
    /// </summary>
    public class SpriteAnimator : AbstractSpriteAnimator
    {
        public bool IsGenerated { get; private set; }

        /// <summary>Prepares the animator; when playDefault, the first clip starts playing.</summary>
        public void Generate(bool playDefault)
        {
            IsGenerated = true;
            if (playDefault && _animation != null && _animation.Clips.Count > 0)
            {
                Play(_animation.Clips[0].Name);
            }
        }
    }
}
