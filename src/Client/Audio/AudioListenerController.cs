/*
 * Keeps the transform to follow and copies its position into Position on every late tick; with no
 * transform, or one whose Unity transform is gone, Position keeps its last value.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Audio
{
    /// <summary>Keeps the listener's position on the followed transform, each frame.</summary>
    public class AudioListenerController : IAudioListenerController, ILateTickable
    {
        private ITransform _follow;

        public Vector3 Position { get; private set; }

        public void SetFollowTransform(ITransform follow)
        {
            _follow = follow;
            // Updates Position at once, so it is correct even before the next LateTick.
            LateTick();
        }

        public void LateTick()
        {
            if (_follow != null && _follow.MonoTransform != null)
            {
                Position = _follow.Position;
            }
        }
    }
}
