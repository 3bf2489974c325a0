using UnityEngine;

namespace Fennelia.Cartography.Sky
{
    public interface ISkyRenderer
    {
        Color Top { get; }
        Color Horizon { get; }

        /// <summary>
        /// Blends the current sky towards the given colours over the elapsed seconds.
        /// </summary>
        void Blend(ISkyColor target, float deltaTime);
    }
}
