/*
 * Stores each achievement's progress and completion flag under two PlayerPrefs keys derived from
 * its name. SetProgress clamps negative values to zero and hands values at or above the maximum to
 * Complete, which stores the maximum as progress and sets the flag. Once the flag is set, both
 * methods return early, so a completed achievement's progress never changes again.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// Achievements recorded on this machine in PlayerPrefs. An achievement whose name ends in
    /// "_N" (for example BurrowUp_3) needs progress N; any other needs progress 1.
    /// </summary>
    public class LocalAchievementManager : IAchievementManager
    {
        private const string KeyPrefix = "achievements.";

        private readonly IPlayerPrefs _playerPrefs;

        public LocalAchievementManager(IPlayerPrefs playerPrefs)
        {
            _playerPrefs = playerPrefs;
        }

        public bool IsCompleted(AchievementName achievement)
        {
            return _playerPrefs.GetBool(CompletedKey(achievement), false);
        }

        public void Complete(AchievementName achievement)
        {
            if (IsCompleted(achievement))
            {
                return;
            }

            // Writing the maximum makes CurrentProgress report full progress for a completed
            // achievement, even when Complete is called directly.
            _playerPrefs.SetInt(ProgressKey(achievement), GetMaxProgress(achievement));
            _playerPrefs.SetBool(CompletedKey(achievement), true);
            UnityEngine.Debug.Log($"Achievement unlocked: {achievement}");
        }

        public int CurrentProgress(AchievementName achievement)
        {
            return _playerPrefs.GetInt(ProgressKey(achievement), 0);
        }

        public void SetProgress(AchievementName achievement, int progress)
        {
            if (IsCompleted(achievement))
            {
                return;
            }

            var max = GetMaxProgress(achievement);
            // For BurrowUp_3, progress 5 completes the achievement and stores 3 rather than 5.
            if (progress >= max)
            {
                Complete(achievement);
                return;
            }

            _playerPrefs.SetInt(ProgressKey(achievement), progress < 0 ? 0 : progress);
        }

        public int GetMaxProgress(AchievementName achievement)
        {
            var name = achievement.ToString();
            var separator = name.LastIndexOf('_');
            // Only a positive number after the last underscore counts: a suffix of 0, a non-number
            // or no underscore at all gives 1.
            if (separator >= 0 && int.TryParse(name.Substring(separator + 1), out var count) && count > 0)
            {
                return count;
            }

            return 1;
        }

        /// <summary>
        /// For BurrowUp_3 this gives achievements.BurrowUp_3.progress.
        /// </summary>
        private static string ProgressKey(AchievementName achievement) => $"{KeyPrefix}{achievement}.progress";

        private static string CompletedKey(AchievementName achievement) => $"{KeyPrefix}{achievement}.completed";
    }
}
