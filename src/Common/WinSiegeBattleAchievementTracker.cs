/*
 * Completes when a battle result is for a town-siege walls map, was a siege battle fought in
 * adventure mode and was not a quick battle. The side picked by the constructor flag must also
 * have won and belong to a local human team. Only that side is checked, so an attacker tracker
 * ignores defender victories and the reverse. No state is kept.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Defeat an enemy fort or fungus grove, either as an attacker or defender.
/// </summary>
public class WinSiegeBattleAchievementTracker : AbstractAchievementTracker {
  private IClientAdventureFacade _adventureFacade;
  readonly bool _winAsAttacker;
  
  public WinSiegeBattleAchievementTracker(bool winAsAttacker, IClientAdventureFacade adventureFacade, IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
    _winAsAttacker = winAsAttacker;
    _adventureFacade = adventureFacade;
  }
    
  /// <summary>
  /// Defender trackers also listen on other players' turns, so a siege started by another team can
  /// still count; attacker trackers do not.
  /// </summary>
  public override bool TrackOnOtherPlayersTurns => !_winAsAttacker;

  public override void Reset() { }
  
  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is BattleResultCommand.Response battleResult) {
      var battleStats = battleResult.Result.Statistics;
      var battleMap = battleResult.Result.Map;

      // All four conditions must hold; for example, a quick battle on a siege map never counts.
      if (battleMap.Metadata.Type == Server.Adventure.Map.Provider.LevelType.BattleTownSiege_Walls
          && battleStats.WasSiegeBattle
          && !battleStats.WasQuickBattle
          && battleStats.BattleMode == BattleMode.Adventure) {
        // check for attacker / defender roles and victories, complete if the local player won.
        if (_winAsAttacker
            && battleStats.Attacker.Outcome == BattleOutcome.Victory
            && _adventureFacade.Teams.GetIsLocalAndHuman(battleStats.Attacker.TeamId)) {
          // got the achievement
          Complete();
        } else if (!_winAsAttacker
                   && battleStats.Defender.Outcome == BattleOutcome.Victory
                   && _adventureFacade.Teams.GetIsLocalAndHuman(battleStats.Defender.TeamId)) {
          // got the achievement
          Complete();
        }
      }
    }
  }
}
}
