namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Horizontal placement of a text in a details panel. The differently spelled names are the
    /// same placement.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,

        left = Left,
        CENTER = Center,
        AlignCenter = Center,
        AlignRight = Right,
    }
}
