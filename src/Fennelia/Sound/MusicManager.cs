namespace Fennelia.Sound
{
    /// <summary>
    /// Keeps the music that should play. A request replaces the current music unless the current
    /// one was set with higher importance; NoChange keeps the music but can raise or lower its hold.
    /// </summary>
    public class MusicManager : IMusicManager
    {
        private readonly ISoundManager _soundManager;

        public MusicType CurrentType { get; private set; } = MusicType.None;

        public MusicImportance CurrentImportance { get; private set; } = MusicImportance.Default;

        public MusicManager(ISoundManager soundManager)
        {
            _soundManager = soundManager;
        }

        public void SetType(MusicType type, MusicImportance importance)
        {
            if (type == MusicType.NoChange)
            {
                CurrentImportance = importance;
                return;
            }

            if (importance < CurrentImportance)
            {
                return;
            }

            CurrentImportance = importance;
            if (type == CurrentType)
            {
                return;
            }

            CurrentType = type;
            _soundManager.SetState("Music", type.ToString());
        }
    }
}
