namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Vertical placement of a text in a details panel. The differently spelled names are the same
    /// placement; Left places at the top like Top.
    /// </summary>
    public enum VerticalAlignment
    {
        Top = 0,
        Middle = 1,
        Bottom = 2,

        top = Top,
        Left = Top,
        Center = Middle,
        CENTER = Middle,
        AlignCenter = Middle,
    }
}
