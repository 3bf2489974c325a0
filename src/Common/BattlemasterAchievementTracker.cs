/*
 * Adds one to progress when the game is in battle mode, a damage response leaves its target with
 * no size, and IsBattleOver reports the battle over with a true result. No state is kept, so Reset
 * is empty.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Defeat every enemy in a battle!
/// </summary>
public class BattlemasterAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  public BattlemasterAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
  }
    
  public override bool TrackOnOtherPlayersTurns => true;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    // The conditions run left to right, so IsBattleOver is asked only after a killing blow, and
    // its out value is read only when it returned true.
    if (_battleFacade.GameMode == Common.Game.GameMode.Battle
        && response is DamageBattleTroopCommand.Response killResponse
        && killResponse.Damage.SizeAfter <= 0
        && IsBattleOver(_battleFacade, out var result) 
        && result
    ) {
      AddToProgress(1);
    }
  }
}
}
