using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Sound
{
    /// <summary>
    /// Posts sound events and sets the sound engine's states, switches and real-time parameters.
    /// </summary>
    public interface ISoundManager
    {
        IEventController PostEvent(string key);

        /// <summary>Posts the event on the given object, so it follows that object.</summary>
        IEventController PostEvent(string key, GameObject target);

        /// <summary>Posts the event at a world position.</summary>
        IEventController PostEvent(string key, float3 position);

        void SetState(string group, string state);

        void SetSwitch(string group, string value, GameObject target);

        void SetRTCPValue(string parameter, float value);

        /// <summary>Plays the clip once it has loaded; when there is no clip, posts the event instead.</summary>
        void TryPlayUnityClipOrPostEvent(Async<AudioClip> clip, string fallbackEventKey);
    }
}
