/*
 * Counts kills made by a troop that is on a local team and carries a given trait, and completes
 * once enough of them happen within one attack. A damage response counts as a kill when the
 * target's health after the hit is 0 or less, the attacker exists, its team is local and it has
 * the trait. Every PerformBattleTroopAttackCommand response zeroes the count through Reset, so
 * only kills between two such responses add up.
 */
using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Kill count while attacking with a given trait achievement provider implementation.
/// </summary>
public class AttackWithTraitKillCountAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  readonly BacteriaTypes _attackerTrait;

  readonly int _killCount;
  /// <summary>
  /// Kills counted since the last Reset or attack-performed response.
  /// </summary>
  int _count;

  public AttackWithTraitKillCountAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, BacteriaTypes attackerTrait, int killCount) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _attackerTrait = attackerTrait;
    _killCount = killCount;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;

  public override void Reset() {
    _count = 0;
  }
  
  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is DamageBattleTroopCommand.Response damageResponse) {
      // check kill
      if (damageResponse.Damage.HealthAfter > 0) {
        return;
      }

      // check attacker belongs to the local team
      var target = _battleFacade.Troops.Get(damageResponse.AttackingTroopId);

      // The troop looked up above is the attacker, not the damaged troop; an id that matches no
      // troop ends the check here.
      if (target == null) {
        return;
      }

      if (!_battleFacade.Teams.GetIsLocal(target.TeamId)) {
        return;
      }

      // check trait
      if (!HasTrait(target)) {
        return;
      }

      // increment kill count!
      _count++;
      
      // complete if needed
      if (_count >= _killCount) {
        Complete();
      }
    }

    if (response is PerformBattleTroopAttackCommand.Response) {
      Reset();
    }
  }

  /// <summary>
  /// True when any bacteria on the troop has the configured type; a troop with no bacterias gives
  /// false.
  /// </summary>
  private bool HasTrait(IBacteriaOwner troopState) {
    return troopState.Bacterias.Any(bacteria => bacteria.BacteriaType == _attackerTrait);
  }
}
}
