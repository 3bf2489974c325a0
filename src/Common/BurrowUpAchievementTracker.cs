/*
 * Completes when a successful burrow-up response names a troop on a local team that has at least
 * the configured number of ranged enemies within melee reach. Failed burrows, unknown troop ids
 * and troops that are not local are ignored, and nothing is stored between responses.
 */
using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {

/// <summary>
/// Performed when an attacking troop burrows up into a hex adjacent to 2 or more ranged enemies.
/// </summary>
public class BurrowUpAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  /// <summary>
  /// Minimum count of ranged enemies in reach; with 2, for example, a single ranged enemy nearby is
  /// not enough.
  /// </summary>
  readonly int _adjacentRangedTroops;

  public BurrowUpAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, int adjacentRangedTroops) : base(achievementManager, achievementName) {
    _adjacentRangedTroops = adjacentRangedTroops;
    _battleFacade = battleFacade;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is BurrowUpCommand.Response burrowUp) {
      if (!burrowUp.BurrowSuccess) return;
      var burrowTroop = _battleFacade.Troops.Get(burrowUp.TroopId);
      
      if (burrowTroop == null) return;
      if (!_battleFacade.Teams.GetIsLocal(burrowTroop.TeamId)) return;

      // Only troops the level reports as enemies within melee reach are filtered, so ranged allies
      // never count.
      var adjacentRanged = _battleFacade.Level.AllEnemiesWithinMeleeReach(burrowTroop)
                                        .Count(t => t.GetIsRanged());

      if (adjacentRanged >= _adjacentRangedTroops) {
        Complete();
      }
    } 
  }
}
}
