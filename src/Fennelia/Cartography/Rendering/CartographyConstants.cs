/*
 * Process-wide static state: the chunk side length that renderers read and a quality level that
 * starts at High. Assigning the current value raises no event. Subscribers stay referenced by the
 * static event until they are removed.
 */
using System;

namespace Fennelia.Cartography.Rendering
{
    /// <summary>
    /// Global cartography options. Setting the quality raises onQualityChanged when it changes.
    /// </summary>
    public static class CartographyConstants
    {
        public const int DefaultChunkSize = 16;

        private static CartographyQuality _quality = CartographyQuality.High;

        public static event Action onQualityChanged;

        public static CartographyQuality quality
        {
            get => _quality;
            set
            {
                if (_quality == value)
                {
                    return;
                }

                _quality = value;
                onQualityChanged?.Invoke();
            }
        }
    }
}
