/*
 * Adds a damage response's kill count to progress when the damage has the configured type, the
 * attacker's team is one the stats manager says to track, and the damaged troop is on a different
 * team. Both troops must resolve. Nothing is stored, so Reset is empty, and responses count on
 * other players' turns too.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Kill enemies with attacks of a given damage type
/// </summary>
public class DieByTheXAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  DamageType _damageType;

  public DieByTheXAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, DamageType damageType) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _damageType = damageType;
  }
    
  public override bool TrackOnOtherPlayersTurns => true;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is DamageBattleTroopCommand.Response damageResponse) {
      if (damageResponse.Damage.Kills > 0
          && damageResponse.Damage.Type == _damageType) {

        var attacker = _battleFacade.Troops.Get(damageResponse.AttackingTroopId);
        var target = _battleFacade.Troops.Get(damageResponse.Damage.StateId);

        if (attacker != null && target != null
            && BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, attacker.TeamId)
        ) {
          // Example: for a melee tracker, a melee hit that kills 5 of an enemy troop adds 5; the
          // same hit on an allied troop adds nothing.
          if (attacker.TeamId != target.TeamId) { // hit enemy
            AddToProgress(damageResponse.Damage.Kills);
          }
        }
      }
    }
  }

}
}
