/*
 * Counts attack responses that the player triggered and whose attacker is the battle's current
 * troop, and completes the achievement once the count reaches the configured target. The count
 * carries over from one response to the next until Reset sets it back to zero.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Counts player-triggered attacks made by the active troop.
/// </summary>
public class AttackCountAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  /// <summary>
  /// Number of qualifying attacks seen since the last Reset.
  /// </summary>
  int _currentCount;
  readonly int _attacks;

  public AttackCountAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, int count) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _attacks = count;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;

  public override void Reset() {
    _currentCount = 0;
  }
  

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is RegisterTroopAttackCommand.Response troopAttackResponse) {
      // check trigger
      if (troopAttackResponse.AttackTrigger != AttackTrigger.Player) {
        return;
      }

      // check active troop
      if (troopAttackResponse.AttackerTroopId != _battleFacade.Troops.Current.Id) {
        return;
      }

      // Example: with a target of 3, the third qualifying response raises the count to 3 and
      // passes the check below.
      ++_currentCount;
      if (_currentCount >= _attacks) {
        Complete();
      }
    }
  }
}
}
