/*
 * Base for achievement trackers that subclasses feed with executed command responses and that
 * record progress through an achievement manager. A private completion flag latches once the
 * achievement is finished, and every progress method checks it first, so nothing more reaches the
 * manager afterwards. Subclasses report through Complete, SetProgress or AddToProgress, and can
 * use IsBattleOver to judge a client battle from the local team's side.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public abstract class AbstractAchievementTracker
    {
        public readonly AchievementName AchievementName;
        private IAchievementManager _achievementManager;
        /// <summary>
        /// Latched true by Complete or when progress reaches the manager's maximum; nothing in this
        /// class clears it.
        /// </summary>
        private bool _completed;

        public abstract bool TrackOnOtherPlayersTurns { get; }

        public abstract void Reset();

        public abstract void CommandExecuted(ICommandResponse response);

        protected AbstractAchievementTracker(IAchievementManager achievementManager,
                                             AchievementName           achievementName)
        {
            _achievementManager = achievementManager;
            AchievementName     = achievementName;
        }

        protected void Complete()
        {
            if (_completed)
            {
                return;
            }

            _completed = true;

            Debug.Log($"Completed achievement {AchievementName}");

            _achievementManager.Complete(AchievementName);
        }

        /// <summary>
        /// Only raises stored progress, never lowers it: with current 3, a call with 5 and a
        /// maximum of 5 stores 5 and latches completion, while a call with 2 changes nothing.
        /// </summary>
        protected void SetProgress(int progress)
        {
            if (_completed)
            {
                return;
            }

            var currentProgress = _achievementManager.CurrentProgress(AchievementName);

            if (progress > currentProgress)
            {
                _achievementManager.SetProgress(AchievementName, progress);
                _completed = progress >= _achievementManager.GetMaxProgress(AchievementName);
            }
        }

        /// <summary>
        /// Adds to the manager's current value rather than a local count, and ignores zero or
        /// negative additions. Example: current 2 plus 3 gives 5, which with a maximum of 5 latches
        /// completion.
        /// </summary>
        protected void AddToProgress(int addition)
        {
            if (_completed || (addition <= 0))
            {
                return;
            }

            var newProgress = _achievementManager.CurrentProgress(AchievementName) + addition;
            _achievementManager.SetProgress(AchievementName, newProgress);

            _completed = newProgress >= _achievementManager.GetMaxProgress(AchievementName);
        }

        public bool IsCompleted => _completed;

        /// <summary>
        /// The outcome is computed with the local team's commander first, so Victory means the
        /// local side won; the out flag also needs stats tracking enabled for that team. Returns
        /// false only while the outcome is still Unknown.
        /// </summary>
        protected bool IsBattleOver(IClientBattleFacade battleFacade, out bool isVictoryForAchievementTracking)
        {
            var localTeamIsAttacker = battleFacade.Teams.GetIsLocal(battleFacade.Teams.AttackingTeam.Id);

            var battleOutcome = localTeamIsAttacker
                ? BattleCalculator.GetBattleOutcome(battleFacade.Commanders.Attacker, battleFacade.Commanders.Defender, battleFacade.Troops.All)
                : BattleCalculator.GetBattleOutcome(battleFacade.Commanders.Defender, battleFacade.Commanders.Attacker, battleFacade.Troops.All);

            isVictoryForAchievementTracking = battleOutcome == BattleOutcome.Victory &&
                                              BattlePlayerStatsManager.ShouldTrackStatsForTeam(battleFacade, localTeamIsAttacker ? battleFacade.Teams.AttackingTeam.Id : battleFacade.Teams.DefendingTeam.Id);

            return battleOutcome != BattleOutcome.Unknown;
        }
    }
}
