namespace Fennelia.Sound
{
    /// <summary>
    /// Music to play. Stored as a byte in map and trigger data; 255 marks a value that was never set.
    /// </summary>
    public enum MusicType : byte
    {
        None = 0,
        NoChange = 1,
    }
}
