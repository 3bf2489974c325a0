/*
 * Waits for a Rush ability activation, stores the rushing troop's id, then counts opportunity
 * attacks whose damage lands on that troop, completing at three. Before a Rush is seen, only
 * ability-begin responses are checked; after that, only attack responses are, so a second Rush
 * does not replace the stored id until Reset.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Use a Stealth troop’s ability to draw an opp. opportunity attack 3 times in the same battle.
/// </summary>
public class ComingThroughAchievevementTracker : AbstractAchievementTracker {
  int _aoosTriggered;
  /// <summary>
  /// -1 means no Rush seen yet; the check below treats any id of 0 or more as a stored troop.
  /// </summary>
  int _rushingTroopId = -1;

  public ComingThroughAchievevementTracker(IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
  }
    
  public override bool TrackOnOtherPlayersTurns => false;

  public override void Reset() {
    _rushingTroopId = -1;
    _aoosTriggered = 0;
  }
  

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (_rushingTroopId >= 0) {
      if (response is PerformBattleTroopAttackCommand.Response attack 
          && attack.Damage.AttackTrigger == AttackTrigger.Opportunity 
          && attack.Damage.StateId == _rushingTroopId
      ) {
        // opp-attack!
        _aoosTriggered++;

        // check completion
        if (_aoosTriggered >= 3) {
          Complete();
        }
      }
    } else if (response is TroopAbilityActivationBeginCommand.Response beginAbility
        && beginAbility.TroopAbility == TroopAbilityType.Rush) {
      _rushingTroopId = beginAbility.BattleTroopId;
    }
  }
}
}
