namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>The sprite animator of simple map objects (e.g. a building changing look).</summary>
    public class SimpleSpriteAnimator : AbstractSpriteAnimator
    {
    }
}
