/*
 * Completes when the troop last pushed by a Repel spell has also taken at least the configured
 * number of mine hits in a row and is not on the current team. A Repel cast stores its first
 * affected target, and any other spell cast clears all state through Reset. Mine damage is counted
 * per troop and starts again whenever a different troop is hit. Both paths run the completion
 * check, so the repel and the mine hits can come in either order.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Use a repel spell to push an enemy into a hex with a mine, detonating it
/// </summary>
public class RepelIntoExplosiveFungiAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  readonly int _mineDetonateCount;

  int _damageCount;

  /// <summary>
  /// Both ids start at -1, so they are equal before any event; a damage count of 0 keeps the check
  /// from passing for any target of 1 or more.
  /// </summary>
  int _troopPushedByRepel = -1;
  int _troopDamagedByFungi = -1;

  public RepelIntoExplosiveFungiAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, int mineDetonateCount) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _mineDetonateCount = mineDetonateCount;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;

  public override void Reset() {
    _damageCount = 0;
    _troopPushedByRepel = -1;
    _troopDamagedByFungi = -1;
  }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is CastBattleSpellCommand.Response castResponse) {
      if (castResponse.Spell == SpellTypes.Repel) {
        // catch repel
        _troopPushedByRepel = castResponse.CastResponse.TargetsAffected[0].Id;
        CheckForCompletion();
      } else {
        Reset();
      }
    } else if (response is DamageBattleTroopCommand.Response damageResponse 
        && damageResponse.TryGetBacteriaType(out var type) 
        && type is BacteriaTypes.MineDamage or BacteriaTypes.MineFreeze or BacteriaTypes.MineShade) {
      // catch mine
      var troopId = damageResponse.Damage.StateId;
      
      // reset if different
      if (troopId != _troopDamagedByFungi) {
        // Example: with a target of 2, two mine hits on troop 7 give a count of 2, but a hit on
        // troop 9 between them starts a new count of 1 for troop 9.
        _troopDamagedByFungi = troopId;
        _damageCount = 0;
      }
      
      // inc count
      _damageCount++;
      
      CheckForCompletion();
    } 
  }

  private void CheckForCompletion() {
    // check are the repelled and damaged the same singular troop?
    if (_damageCount >= _mineDetonateCount && _troopDamagedByFungi == _troopPushedByRepel) {
      // by opponent?
      if (_battleFacade.Troops.Get(_troopDamagedByFungi).TeamId != _battleFacade.Teams.Current.Id) {
        Complete();
      }
    }
  }
}
}
