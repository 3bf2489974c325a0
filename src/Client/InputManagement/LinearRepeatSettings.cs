using System;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Hold-to-repeat timing of a stick: the deadzone under which the stick counts as released,
    /// the delay before the first repeat and the time between repeats (seconds).
    /// </summary>
    [Serializable]
    public struct LinearRepeatSettings
    {
        public float Deadzone;
        public float RepeatStartDelay;
        public float RepeatTiming;
    }
}
