using System;
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// Plays the animations of a sprite figure: which clip plays, its look (flip, offset, colour,
    /// opacity, visibility), and callbacks for its trigger frames, named events and completion.
    /// </summary>
    public interface ISpriteAnimator
    {
        string Name { get; }
        SpriteAnimation Animation { get; }
        string CurrentClipName { get; }

        /// <summary>The transform of the drawn sprite.</summary>
        Transform DefaultSpriteTransform { get; }

        /// <summary>The sprite used for hit testing: the current frame.</summary>
        Sprite CollisionSprite { get; }

        bool FlipX { get; set; }
        Vector3 Offset { get; set; }
        Color Color { get; set; }
        float Alpha { get; set; }
        bool Visible { get; set; }

        /// <summary>Called at each trigger frame of the playing clip.</summary>
        Action OnTrigger { get; set; }

        /// <summary>Called when a clip that does not loop ends.</summary>
        Action OnComplete { get; set; }

        /// <summary>Raised with each named event of the playing clip.</summary>
        event Action<string> OnEventTrigger;

        /// <summary>Raised with the clip name when a clip that does not loop ends.</summary>
        event Action<string> OnAnimationCompleted;

        void Play(string clipName);
        bool Has(string clipName);
        int GetNumberOfTriggers(string clipName);
    }
}
