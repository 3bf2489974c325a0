using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Achievement tracker for a local troop killed by a retaliation attack from an enemy troop with the relentless bacteria
/// </summary>
public class QuickRetaliationDeathAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  public QuickRetaliationDeathAchievementTracker(
      IClientBattleFacade battleFacade,
      IAchievementManager achievementManager,
      AchievementName achievementName) :
      base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
  }

  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is DamageBattleTroopCommand.Response damageResponse) {
      // if a retaliation attack kills something...
      if (damageResponse.Damage.AttackTrigger == AttackTrigger.Retaliation 
          && damageResponse.Damage.SizeAfter <= 0) {

        var target = _battleFacade.Troops.Get(damageResponse.Damage.StateId);
        
        if (target == null) return;
        
        var team = target.TeamId;

        // if it killed our own
        if (_battleFacade.Teams.GetIsLocal(team)) {
          var retaliator = _battleFacade.Troops.Get(damageResponse.AttackingTroopId);
          // The retaliator is not null-checked, unlike the target.
          if (_battleFacade.Teams.GetIsLocal(retaliator.TeamId)) {
            return;
          }
          
          // check bacteria
          foreach (var bacteria in retaliator.Bacterias) {
            if (bacteria.BacteriaType == BacteriaTypes.Relentless) {
              // got the achievement
              Complete();
              return;
            }
          }
        }
      }
    }
  }
}
}
