/*
 * On each successful battle spell cast, sets progress to the number of distinct spells in the
 * player's combined stats that have been cast at least once. Progress is recomputed from the
 * stats, not added to, so casting one spell again and again never raises it past one.
 */
using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;
using Debug = UnityEngine.Debug;

namespace SongsOfConquest.Common {

/// <summary>
/// Tracks how many different spells have been cast at least once.
/// </summary>
public class CastEachSpellAchievementTracker : AbstractAchievementTracker {

  IPlayerStatsReader _playerStats;

  public CastEachSpellAchievementTracker(IPlayerStatsReader playerStats, IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
    _playerStats = playerStats;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is CastBattleSpellCommand.Response castResponse && castResponse.CastResponse.Success) {
      // Combines online, offline and campaign stats, so a first cast in any of those modes counts
      // toward the total.
      var spellStats = _playerStats.ReadonlyStats.GetCombinedSpellStats(includeOnline: true, includeOffline: true, includeCampaigns: true);
      SetProgress(spellStats.Count(s => s.TimesCast > 0));
    } 
  }
}
}
