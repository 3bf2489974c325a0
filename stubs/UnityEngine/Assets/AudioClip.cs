// Stand-in for the game engine's UnityEngine API: an audio clip (length and name only).
namespace UnityEngine {
    public sealed class AudioClip : Object {
        public float length { get; set; }

        public int samples { get; set; }

        public int channels { get; set; } = 2;

        public int frequency { get; set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }
}
