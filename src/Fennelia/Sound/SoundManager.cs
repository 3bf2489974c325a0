using System.Collections.Generic;
using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Sound
{
    /// <summary>
    /// Sound manager without audio output: it records each posted event and clip, and keeps the
    /// current states, switches and parameter values, so the game's sound requests can be read back.
    /// </summary>
    public class SoundManager : ISoundManager
    {
        /// <summary>One sound request: the event key (or clip name) and where it was played.</summary>
        public class PlayedSound
        {
            public string Key;
            public string TargetName;
            public float3? Position;
            public bool IsClip;
            public EventController Controller;
        }

        /// <summary>Stays active until stopped, since nothing plays to an end.</summary>
        public class EventController : IEventController
        {
            public bool IsActive { get; private set; } = true;

            public bool IsDisposed { get; private set; }

            public void Stop()
            {
                IsActive = false;
            }

            public void MarkAsDisposed()
            {
                IsDisposed = true;
                IsActive = false;
            }
        }

        private readonly List<PlayedSound> _played = new List<PlayedSound>();
        private readonly Dictionary<string, string> _states = new Dictionary<string, string>();
        private readonly Dictionary<(string group, GameObject target), string> _switches = new Dictionary<(string, GameObject), string>();
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public IEventController PostEvent(string key)
        {
            return Record(key, null, null, false);
        }

        public IEventController PostEvent(string key, GameObject target)
        {
            return Record(key, target != null ? target.name : null, null, false);
        }

        public IEventController PostEvent(string key, float3 position)
        {
            return Record(key, null, position, false);
        }

        public void SetState(string group, string state)
        {
            _states[group] = state;
        }

        public void SetSwitch(string group, string value, GameObject target)
        {
            _switches[(group, target)] = value;
        }

        public void SetRTCPValue(string parameter, float value)
        {
            _parameters[parameter] = value;
        }

        public void TryPlayUnityClipOrPostEvent(Async<AudioClip> clip, string fallbackEventKey)
        {
            if (clip == null)
            {
                PostEvent(fallbackEventKey);
                return;
            }

            clip.Wait(loaded =>
            {
                if (loaded != null)
                {
                    Record(loaded.name, null, null, true);
                }
                else
                {
                    PostEvent(fallbackEventKey);
                }
            });
        }

        private IEventController Record(string key, string targetName, float3? position, bool isClip)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            var controller = new EventController();
            _played.Add(new PlayedSound
            {
                Key = key,
                TargetName = targetName,
                Position = position,
                IsClip = isClip,
                Controller = controller,
            });
            return controller;
        }
    }
}
