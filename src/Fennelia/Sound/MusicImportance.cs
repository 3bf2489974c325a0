namespace Fennelia.Sound
{
    /// <summary>How strongly a music request holds: a more important request is not replaced by a less important one.</summary>
    public enum MusicImportance : byte
    {
        Default = 0,
        CommanderTrigger = 1,
    }
}
