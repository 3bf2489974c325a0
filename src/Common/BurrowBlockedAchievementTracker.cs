using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Completes when an enemy burrow-up is blocked by a tracked troop.
/// </summary>
public class BurrowBlockedAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  public BurrowBlockedAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
  }
    
  public override bool TrackOnOtherPlayersTurns => true;  // Can happen on other players' turns, doesn't need to happen on player's turn? This is relevant to opponents burrowing to the players territory FROM their side, so won't count
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    // Only failed burrow-ups count; a successful one returns straight away.
    if (response is BurrowUpCommand.Response burrowUp) {
      if (burrowUp.BurrowSuccess) {
        return;
      }
      
      var burrowee = _battleFacade.Troops.Get(burrowUp.TroopId);
      // The blocker is looked up from the local controlling team's point of view at the target
      // hex, so the burrowing troop must not share the blocker's team.
      var enemy = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.LocalTeamIdInControl, burrowUp.Target);

      if (enemy != null 
          && BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, enemy.TeamId)
          && burrowee.TeamId != enemy.TeamId
      ) {
        Complete();
      }
    }
  }
}
}
