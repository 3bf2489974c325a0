namespace SongsOfConquest.Common.ArtifactActions
{
    public enum ArtifactActionType : int
    {
        /// <summary>
        /// Zero is the default and invalid value, so a loaded action never carries a real meaning
        /// by accident.
        /// </summary>
        Default                 = 0, // for loading, which is, 0 is always default and invalid
        CloseWindowOnExecute    = 1, // Call when an artifact action will always close the local view
    }
}
