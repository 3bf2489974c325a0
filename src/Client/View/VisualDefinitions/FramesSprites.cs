using System;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>A set of frame sprites (e.g. the frames of a faction's wielder portraits).</summary>
    [Serializable]
    public class FramesSprites
    {
    }
}
