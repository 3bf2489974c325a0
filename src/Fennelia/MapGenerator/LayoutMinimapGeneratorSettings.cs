using UnityEngine;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Look of the preview image drawn from a random map layout.
    /// </summary>
    [CreateAssetMenu(menuName = "Fennelia/Map Generator/Layout Minimap Settings")]
    public class LayoutMinimapGeneratorSettings : ScriptableObject
    {
        public int Resolution = 128;
        public Color BackgroundColor = new Color(0.1f, 0.16f, 0.25f, 1f);
        public Color RegionColor = new Color(0.45f, 0.55f, 0.35f, 1f);
        public Color ConnectionColor = new Color(0.8f, 0.7f, 0.5f, 1f);
        public Color[] PlayerColors = new Color[0];
        /// <summary>
        /// Radius of a region disc at fill 1, as a share of the image size.
        /// </summary>
        public float RegionRadius = 0.08f;
    }
}
