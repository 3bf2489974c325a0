using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// One animation of a sprite figure: its frames, frame rate, whether it loops, the frames that
    /// trigger (e.g. the hit of an attack) and the named events it sends.
    /// </summary>
    [Serializable]
    public class SpriteAnimationClip
    {
        public string Name;
        public List<Sprite> Frames = new List<Sprite>();
        public float FrameRate = 12f;
        public bool Loop;
        public List<int> TriggerFrames = new List<int>();
        public List<string> Events = new List<string>();

        /// <summary>The length in seconds.</summary>
        public float Duration => FrameRate > 0f ? Frames.Count / FrameRate : 0f;
    }
}
