/*
 * Accepts sound requests without producing any audio. Every post with a non-empty key returns a
 * new EventController that stays active until Stop or MarkAsDisposed. States, switches and
 * parameters are dropped. The clip-or-fallback path posts the fallback event only when there is no
 * clip handle or the handle completes with null.
 */
using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Sound
{
    /// <summary>
    /// Sound manager without audio output: each event gets a controller that stays active until
    /// stopped; states, switches and parameters go nowhere.
    /// </summary>
    public class SoundManager : ISoundManager
    {
        /// <summary>Stays active until stopped, since nothing plays to an end.</summary>
        public class EventController : IEventController
        {
            public bool IsActive { get; private set; } = true;

            public bool IsDisposed { get; private set; }

            public void Stop()
            {
                IsActive = false;
            }

            /// <summary>
            /// Clears IsActive as well, so a disposed handle never reports itself as playing.
            /// </summary>
            public void MarkAsDisposed()
            {
                IsDisposed = true;
                IsActive = false;
            }
        }

        public IEventController PostEvent(string key)
        {
            return Record(key);
        }

        /// <summary>
        /// The target is ignored; the controller is the same as for the key-only overload.
        /// </summary>
        public IEventController PostEvent(string key, GameObject target)
        {
            return Record(key);
        }

        public IEventController PostEvent(string key, float3 position)
        {
            return Record(key);
        }

        public void SetState(string group, string state)
        {
        }

        public void SetSwitch(string group, string value, GameObject target)
        {
        }

        public void SetRTCPValue(string parameter, float value)
        {
        }

        public void TryPlayUnityClipOrPostEvent(Async<AudioClip> clip, string fallbackEventKey)
        {
            if (clip == null)
            {
                PostEvent(fallbackEventKey);
                return;
            }

            // Runs at once if the clip has already finished loading; a clip that loads
            // successfully posts nothing.
            clip.Wait(loaded =>
            {
                if (loaded == null)
                {
                    PostEvent(fallbackEventKey);
                }
            });
        }

        /// <summary>
        /// Returns null for a null or empty key, so the caller gets no controller to stop.
        /// </summary>
        private static IEventController Record(string key)
        {
            return string.IsNullOrEmpty(key) ? null : new EventController();
        }
    }
}
