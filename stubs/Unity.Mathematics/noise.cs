// Stand-in for the game engine's Unity.Mathematics noise: classic 2D gradient (Perlin-style) noise, roughly in [-1, 1].
namespace Unity.Mathematics
{
    public static class noise
    {
        /// <summary>Gradient noise at a point; 0 at every integer lattice point, smooth in between.</summary>
        public static float cnoise(float2 p)
        {
            int x0 = (int)math.floor(p.x);
            int y0 = (int)math.floor(p.y);
            float fx = p.x - x0;
            float fy = p.y - y0;

            float n00 = Corner(x0, y0, fx, fy);
            float n10 = Corner(x0 + 1, y0, fx - 1f, fy);
            float n01 = Corner(x0, y0 + 1, fx, fy - 1f);
            float n11 = Corner(x0 + 1, y0 + 1, fx - 1f, fy - 1f);

            float u = Fade(fx);
            float v = Fade(fy);
            float nx0 = math.lerp(n00, n10, u);
            float nx1 = math.lerp(n01, n11, u);

            // A unit gradient gives at most sqrt(0.5) at the cell centre; scale to about [-1, 1].
            return 1.41421356f * math.lerp(nx0, nx1, v);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Corner(int ix, int iy, float dx, float dy)
        {
            // One of 8 unit gradient directions, picked by hashing the lattice point.
            uint h = Hash(ix, iy) & 7u;
            float angle = h * (math.PI / 4f);
            return math.cos(angle) * dx + math.sin(angle) * dy;
        }

        private static uint Hash(int x, int y)
        {
            uint h = (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u;
            h ^= h >> 15;
            h *= 0x2C1B3C6Du;
            h ^= h >> 12;
            h *= 0x297A2D39u;
            h ^= h >> 15;
            return h;
        }
    }
}
