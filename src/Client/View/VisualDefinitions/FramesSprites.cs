using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>A set of frame sprites (e.g. the frames of a faction's wielder portraits).</summary>
    [Serializable]
    public class FramesSprites
    {
        [SerializeField] private List<Sprite> _frames = new List<Sprite>();

        public IReadOnlyList<Sprite> Frames => _frames;
    }
}
