/*
 * Completes when one troop is both teleported to a spot where at least three troops exert zone of
 * control over it and targeted by a successful Dimensional Door, matched through two stored troop
 * ids. A teleport response recomputes the first id and a spell response the second, and each then
 * checks whether the two match. Every later teleport or spell cast clears its id first, so both
 * events must be the latest of their kind. The check runs after either event, so they can happen
 * in either order.
 */
using System.Linq;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;

namespace SongsOfConquest.Common {

/// <summary>
/// Teleport into 3+ ZOCs, which would normally cause an engage, AND also be teleported to again by a Dimensional Door spell before ending the turn
/// </summary>
public class DeepstrikeAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;

  /// <summary>
  /// The two sentinels, -1 here and -2 below, differ, so the ids only match once both hold the same
  /// real troop id.
  /// </summary>
  int _troopTeleportedIntoZoCs = -1;
  int _troopTargetedByDimensionalDoor = -2;

  public DeepstrikeAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() {
    _troopTeleportedIntoZoCs = -1;
    _troopTargetedByDimensionalDoor = -2;
  }
  

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is TeleportBattleTroopCommand.Response teleportResponse) {
      _troopTeleportedIntoZoCs = -1;
      
      // Only teleports that move exactly one troop are considered; a teleport that moves several
      // troops leaves the id cleared.
      if (teleportResponse.Entries.Length == 1) {
        var movingTroop = _battleFacade.Troops.Get(teleportResponse.Entries[0].Id);
        var destination = teleportResponse.Entries[0].NewPosition;
        
        // Counts troops that would exert zone of control over the moving troop at its new
        // position.
        var zocCount = _battleFacade.Troops.All.Count(t => ZoneOfControlTriggerSystem.ExertsZoneOfControl(movingTroop, t, destination, _battleFacade.Level));

        if (zocCount >= 3) {
        _troopTeleportedIntoZoCs = movingTroop.Id;

        CheckCompletion();
        }
      }
      
    } else if (response is CastBattleSpellCommand.Response castResponse) {
      _troopTargetedByDimensionalDoor = -2;
      
      if (castResponse.Spell == SpellTypes.DimensionalDoor && castResponse.CastResponse.Success) {
        // Takes the first affected target of troop type; First needs at least one such target in
        // the cast result.
        _troopTargetedByDimensionalDoor = castResponse.CastResponse.TargetsAffected.First(t => t.TargetType == SpellTargetDefinition.Type.Troop).Id;
        CheckCompletion();
      }
    }
  }

  private void CheckCompletion() {
    if (_troopTeleportedIntoZoCs == _troopTargetedByDimensionalDoor) {
      Complete();
    }
  }
}
}
