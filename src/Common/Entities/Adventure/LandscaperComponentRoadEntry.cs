/*
 * A cartography road entry for the landscaper. It maps the chosen road reference, the update mode
 * and the mask road references to the byte values used by the entry interface.
 */
using Fennelia.Cartography;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class LandscaperComponentRoadEntry : ILandscaperComponentOverridableDataEntry
    {
        [LevelEditor("LevelEditor/Common/ComponentEnabled", false)]
        public bool Enabled;

        [LevelEditor("LandscaperComponentEntry/SetTo", false)]
        [LevelEditorShowIf("Enabled", true)]
        public CartographyRoadReference Reference;

        [LevelEditor("LandscaperComponentEntry/Mode", false)]
        [LevelEditorShowIf("Enabled", true)]
        public CartographyValueUpdateMode Mode;

        /// <summary>
        /// Visible in the editor only for Mask mode, though it is kept in data in every mode.
        /// </summary>
        [LevelEditor("LandscaperComponentEntry/SetIf", false)]
        [LevelEditorShowIf("Mode", CartographyValueUpdateMode.Mask)]
        public List<CartographyRoadReference> Data = new List<CartographyRoadReference>();

        /// <summary>
        /// Returns true regardless of Enabled.
        /// </summary>
        public bool isValid => true;
        public byte value => Reference.value;
        public CartographyValueUpdateMode mode => Mode;
        /// <summary>
        /// Each read projects the list to a new byte array, in order.
        /// </summary>
        public byte[] data => Data.Select(x => x.value).ToArray();
    }
}
