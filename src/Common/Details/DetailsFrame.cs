/*
 * Lists the frames a details panel can be drawn in. Every name has an explicit number, so its
 * value stays fixed. None is 0, so a field that is never set means no frame.
 */
namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// The frame a details panel is drawn in.
    /// </summary>
    public enum DetailsFrame
    {
        None = 0,
        Default = 1,
        DefaultFrame = 2,
        AffinityNestedLarge = 3,
        Bottom = 4,
        BottomRight = 5,
        Circle = 6,
        Compact = 7,
        Details = 8,
        Double = 9,
        FrameTopCircle = 10,
        FrameTopHex = 11,
        Incremental = 12,
        Large = 13,
        Medium = 14,
        ModalWithExit = 15,
        NestedWithHeader = 16,
        Primary = 17,
        Resource = 18,
        Round = 19,
        Secondary = 20,
        SlimTimerAndMessage = 21,
        Small = 22,
        SmallFrame = 23,
        Standard = 24,
        Tilted = 25,
        Unframed = 26,
        WideFrame = 27,
    }
}
