// Stand-in for the game engine's UnityEngine API: 2D gradient noise used by Mathf.PerlinNoise.
using System;

namespace UnityEngine.Internal {
    internal static class Perlin {
        private static readonly int[] _perm = BuildPermutation();

        private static int[] BuildPermutation() {
            var p = new int[512];
            var rng = new System.Random(0);
            var basis = new int[256];
            for (int i = 0; i < 256; i++) {
                basis[i] = i;
            }
            for (int i = 255; i > 0; i--) {
                int j = rng.Next(i + 1);
                int t = basis[i];
                basis[i] = basis[j];
                basis[j] = t;
            }
            for (int i = 0; i < 512; i++) {
                p[i] = basis[i & 255];
            }
            return p;
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Grad(int hash, float x, float y) {
            int h = hash & 3;
            float u = (h & 1) == 0 ? x : -x;
            float v = (h & 2) == 0 ? y : -y;
            return u + v;
        }

        public static float Noise(float x, float y) {
            int xi = (int)Math.Floor(x) & 255;
            int yi = (int)Math.Floor(y) & 255;
            float xf = x - (float)Math.Floor(x);
            float yf = y - (float)Math.Floor(y);
            float u = Fade(xf);
            float v = Fade(yf);
            int aa = _perm[_perm[xi] + yi];
            int ab = _perm[_perm[xi] + yi + 1];
            int ba = _perm[_perm[xi + 1] + yi];
            int bb = _perm[_perm[xi + 1] + yi + 1];
            float x1 = Grad(aa, xf, yf) + u * (Grad(ba, xf - 1f, yf) - Grad(aa, xf, yf));
            float x2 = Grad(ab, xf, yf - 1f) + u * (Grad(bb, xf - 1f, yf - 1f) - Grad(ab, xf, yf - 1f));
            float r = x1 + v * (x2 - x1);
            return Math.Clamp((r + 1f) * 0.5f, 0f, 1f);
        }
    }
}
