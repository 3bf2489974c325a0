namespace SongsOfConquest.Client.Grid.Rendering
{
    /// <summary>Which tiles a grid overlay is drawn on, by their elevation.</summary>
    public enum ElevationRestriction
    {
        /// <summary>Every tile.</summary>
        None,
        /// <summary>Only tiles at the lowest (ground) elevation.</summary>
        GroundOnly,
        /// <summary>Only tiles above the ground elevation.</summary>
        RaisedOnly,
    }
}
