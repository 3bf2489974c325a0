/*
 * Completes when a melee hit kills a troop, the response reports a shade, binder or madness
 * producer bacteria type, the attacker is not on the local team in control, and the attacker and
 * target are friends or foes as the constructor flag requires. Both troops must resolve, and
 * nothing is stored between responses.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Kill enemies with melee attacks whilst under the effect of shadow, binding, or madness
/// </summary>
public class BlindFuryAchievementTracker : AbstractAchievementTracker {
  IClientBattleFacade _battleFacade;
  /// <summary>
  /// When true, the killed troop must be on the attacker's own team; when false, it must be on a
  /// different team.
  /// </summary>
  bool _killFriendly;

  public BlindFuryAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager, AchievementName achievementName, bool killFriendly) : base(achievementManager, achievementName) {
    _battleFacade = battleFacade;
    _killFriendly = killFriendly;
  }
    
  public override bool TrackOnOtherPlayersTurns => false;
  public override void Reset() { }

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is DamageBattleTroopCommand.Response attackResponse
        && attackResponse.Damage.SizeAfter <= 0
        && attackResponse.Damage.Type == DamageType.Melee
        && attackResponse.TryGetBacteriaType(out var type)
        && type is BacteriaTypes.ProducerShade or BacteriaTypes.ProducerBinder or BacteriaTypes.ProducerMadness
    ) {
      var attacker = _battleFacade.Troops.Get(attackResponse.AttackingTroopId);
      var target = _battleFacade.Troops.Get(attackResponse.Damage.StateId);

      if (attacker == null || target == null) return;
      if (attacker.TeamId == _battleFacade.Teams.LocalTeamIdInControl) return; // OPPOSING player must be the one attacking

      // hitting friend / foe depends on argument!
      if ((attacker.TeamId == target.TeamId) == _killFriendly) {
        // Example: with the flag false, an attacker on team 2 that kills a team 1 troop compares
        // false with false and completes; killing a team 2 troop does not.
        Complete();
      }
    }
  }
}
}
