// Stand-in for the game engine's UnityEngine API: global seedable random number generator (xorshift128).
using System;

namespace UnityEngine {
    public static class Random {
        private static uint _s0;
        private static uint _s1;
        private static uint _s2;
        private static uint _s3;

        static Random() {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed) {
            uint s = (uint)seed;
            _s0 = s;
            _s1 = _s0 * 1812433253u + 1u;
            _s2 = _s1 * 1812433253u + 1u;
            _s3 = _s2 * 1812433253u + 1u;
        }

        private static uint NextUInt() {
            uint t = _s0 ^ (_s0 << 11);
            _s0 = _s1;
            _s1 = _s2;
            _s2 = _s3;
            _s3 = _s3 ^ (_s3 >> 19) ^ t ^ (t >> 8);
            return _s3;
        }

        // Uniform in [0, 1] inclusive.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive) {
            if (minInclusive == maxExclusive) {
                return minInclusive;
            }
            if (minInclusive > maxExclusive) {
                int span = minInclusive - maxExclusive;
                return minInclusive - 1 - (int)(NextUInt() % (uint)span);
            }
            uint range = (uint)(maxExclusive - minInclusive);
            return minInclusive + (int)(NextUInt() % range);
        }

        public static Vector2 insideUnitCircle {
            get {
                float angle = Range(0f, Mathf.PI * 2f);
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
    }
}
