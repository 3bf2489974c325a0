using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// An empty gap in a details panel.
    /// </summary>
    public struct DetailsEmptySpace : IDetails
    {
        /// <summary>
        /// The height of a gap, in pixels; names of the same height are the same size.
        /// </summary>
        public enum DetailsSpaceSize
        {
            Mini = 2,
            Tiny = 4,
            ExtraSmall = 6,
            ExtraSmallSpace = ExtraSmall,
            Small = 8,
            S = Small,
            SmallSpace = Small,
            x8 = Small,
            Normal = 12,
            x12 = Normal,
            Medium = 16,
            M = Medium,
            MEDIUM = Medium,
            MediumSpace = Medium,
            Divider = 20,
            Large = 24,
            L = Large,
            LARGE = Large,
            x24 = Large,
            ExtraLarge = 32,
            VeryLarge = 40,
            Double = 48,
            GiantProfile = 96,
        }

        public DetailsSpaceSize Size;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddSpace(Size);
        }
    }
}
