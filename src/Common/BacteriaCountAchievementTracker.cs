/*
 * Completes when a troop on a team the stats manager says to track carries at least the configured
 * number of bacterias whose types appear in the given list. For each entry of an
 * AddBattleBacteriaCommand response, the code checks all bacterias the troop now holds, not only
 * the ones just added. The first entry that qualifies completes the achievement and ends the scan.
 * No state is kept between responses, so Reset has nothing to clear.
 */
using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Completes when a tracked troop carries enough bacterias of the given types.
/// </summary>
public class BacteriaCountAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  readonly int _bacteriaCount;
  readonly BacteriaTypes[] _bacteriaTypes;

  public BacteriaCountAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, int count, params BacteriaTypes[] bacteriaTypes) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _bacteriaCount = count;
    _bacteriaTypes = bacteriaTypes;
  }
    
  public override bool TrackOnOtherPlayersTurns => true;  // Can happen on other players' turns, doesn't need to happen on player's turn.

  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is AddBattleBacteriaCommand.Response bacteriaResponse) {
      foreach (var bacteriaResponseEntry in bacteriaResponse.Entries) {
        var battleObject = _battleFacade.Troops.Get(bacteriaResponseEntry.StateId);

        if (battleObject != null) {
          if (BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, battleObject.TeamId)) {
            // Counts bacteria instances, so two bacterias of the same listed type add two; with an
            // empty type list the count is 0, and only a target of 0 or less passes.
            var bacteria = battleObject.Bacterias.Count(bacteria => _bacteriaTypes.Contains(bacteria.BacteriaType));

            if (bacteria >= _bacteriaCount) {
              // bacteria count satisfied!
              Complete();
              break;
            }
          }
        }
      }
    }
  }
}
}
