/*
 * Names the text styles with explicit values 0 through 35 in an unbroken run. Because every member
 * has a fixed number, inserting a member in the middle would not renumber the others, so a new
 * style can take 36.
 */
namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The text styles of the UI (font face, size and weight).
    /// </summary>
    public enum FontType
    {
        Normal = 0,
        BodyFlavor = 1,
        BoldExtraSmall = 2,
        BoldMedium = 3,
        H3 = 4,
        H5 = 5,
        Header = 6,
        LabelDark = 7,
        Large = 8,
        Medium = 9,
        /// <summary>
        /// MEDIUM_BOLD and MediumBold are separate members with different values, 10 and 11, as are
        /// SMALL_BOLD and SmallItalic further down.
        /// </summary>
        MEDIUM_BOLD = 10,
        MediumBold = 11,
        MediumSerif = 12,
        MediumSerifItalic = 13,
        NormalItalic = 14,
        NormalText = 15,
        NotoSerifUi_med = 16,
        NotoSerifUi_small = 17,
        Paragraph = 18,
        ParagraphSmall = 19,
        PixelFontLargeBold = 20,
        PixelFontSmall = 21,
        PragmataPro_med = 22,
        PragmataPro_small = 23,
        Primary1 = 24,
        Regular = 25,
        Script = 26,
        Secondary2 = 27,
        Small = 28,
        SMALL_BOLD = 29,
        SmallItalic = 30,
        SubTitle = 31,
        Super24 = 32,
        SuperSmall = 33,
        Tiny = 34,
        UnitDescriptionFlavor = 35,
    }
}
