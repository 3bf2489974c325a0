/*
 * Completes when a single damage response deals at least the configured damage and its attacking
 * troop is on a local team. Responses under the threshold, or with an attacker that cannot be
 * found, are ignored, and no state is kept.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Deal 7000 damage in a single attack
/// </summary>
public class DamageAmountAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  readonly int _damage;

  public DamageAmountAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, int damage) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _damage = damage;
  }
    
  public override bool TrackOnOtherPlayersTurns => true;  // Possible on opponent opp-attacks
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is DamageBattleTroopCommand.Response damageResponse) {
      // Example: with a threshold of 7000, a hit of exactly 7000 passes and a hit of 6999 returns
      // here.
      if (damageResponse.Damage.Damage < _damage) {
        return;
      }

      var battleObject = _battleFacade.Troops.Get(damageResponse.AttackingTroopId);

      if (battleObject == null) {
        return;
      }

      if (_battleFacade.Teams.GetIsLocal(battleObject.TeamId)) {
        Complete();
      }
    }
  }
}
}
