// Stand-in for the game engine's Unity.Mathematics Random: a small seedable xorshift generator (value type, state copied with it).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        private uint _state;

        public Random(uint seed)
        {
            _state = 0;
            InitState(seed);
        }

        /// <summary>Restarts the sequence from the seed; a zero seed is rejected because xorshift would stay at zero.</summary>
        public void InitState(uint seed)
        {
            if (seed == 0)
            {
                throw new ArgumentException("Random seed must be non-zero", nameof(seed));
            }

            _state = seed;
            NextState();
        }

        private uint NextState()
        {
            uint previous = _state;
            _state ^= _state << 13;
            _state ^= _state >> 17;
            _state ^= _state << 5;
            return previous;
        }

        public bool NextBool() => (NextState() & 0x80000000u) != 0;

        /// <summary>Uniform in [0, max); 0 when max is not positive.</summary>
        public int NextInt(int max)
        {
            uint next = NextState();
            return max > 0 ? (int)(((ulong)next * (uint)max) >> 32) : 0;
        }

        /// <summary>Uniform in [min, max); min when the range is empty.</summary>
        public int NextInt(int min, int max)
        {
            if (max <= min)
            {
                NextState();
                return min;
            }

            uint range = (uint)(max - min);
            return (int)(min + (long)(((ulong)NextState() * range) >> 32));
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);

        /// <summary>Uniform in [min, max).</summary>
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);

        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
    }
}
