/*
 * Adds a damage response's kill count to progress when the damage is spell damage, or comes from a
 * bacteria type the stats manager treats as a damage spell. The damaged troop must exist and be on
 * a team other than the current one. No state is kept between responses.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Common.Battle.Bacterias;

namespace SongsOfConquest.Common {
/// <summary>
/// Achievement tracker for magic staff kills
/// </summary>
public class DieByTheStaffAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  public DieByTheStaffAchievementTracker(
      IClientBattleFacade battleFacade,
      IAchievementManager achievementManager,
      AchievementName achievementName) :
      base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
  }

  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    // Example: a qualifying response reporting 4 kills on an enemy troop adds 4 to progress.
    if (response is DamageBattleTroopCommand.Response damageResponse) {
      // if the kill was a spell...
      if (damageResponse.Damage.Kills > 0 && (damageResponse.Damage.Type == DamageType.Spell || SpecialCaseSpell(damageResponse))) {
        // check target
        var target = _battleFacade.Troops.Get(damageResponse.Damage.StateId);

        // if not friend
        if (target != null && target.TeamId != _battleFacade.Teams.Current.Id) {
          // got killllsssss!
          AddToProgress(damageResponse.Damage.Kills);
        }
      }
    }
  }

  /// <summary>
  /// TryGetBacteriaType runs first, so type.Value is read only after it returned true.
  /// </summary>
  private bool SpecialCaseSpell(DamageBattleTroopCommand.Response damageResponse) {
    return damageResponse.TryGetBacteriaType(out var type) && BattlePlayerStatsManager.SpecialCaseDamageSpell(type.Value);
  }
}
}
