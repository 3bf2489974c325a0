namespace SongsOfConquest.Client.Grid.Rendering
{
    /// <summary>Which tiles a grid overlay is drawn on, by their elevation.</summary>
    public enum ElevationRestriction
    {
    }
}
