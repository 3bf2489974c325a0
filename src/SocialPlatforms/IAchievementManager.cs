namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>Progress and completion of the player's achievements.</summary>
    public interface IAchievementManager
    {
        bool IsCompleted(AchievementName achievement);

        void Complete(AchievementName achievement);

        int CurrentProgress(AchievementName achievement);

        /// <summary>Stores the progress; reaching the maximum completes the achievement.</summary>
        void SetProgress(AchievementName achievement, int progress);

        /// <summary>Progress needed to complete the achievement.</summary>
        int GetMaxProgress(AchievementName achievement);
    }
}
