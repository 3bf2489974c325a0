namespace Fennelia.Sound
{
    /// <summary>Chooses the music that plays.</summary>
    public interface IMusicManager
    {
        void SetType(MusicType type, MusicImportance importance);
    }
}
