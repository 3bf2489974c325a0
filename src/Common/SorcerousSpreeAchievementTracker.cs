/*
 * Counts successful battle spell casts and completes once five have been seen since the last
 * Reset. Failed casts are ignored, and only Reset sets the count back to zero.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common {
/// <summary>
/// Cast 5 Spells in the same Battle
/// </summary>
public class SorcerousSpreeAchievementTracker : AbstractAchievementTracker {
  
  int _spellsCast;

  public SorcerousSpreeAchievementTracker(IAchievementManager achievementManager, AchievementName achievementName) : base(achievementManager, achievementName) {
  }
    
  public override bool TrackOnOtherPlayersTurns => false;

  public override void Reset() {
    _spellsCast = 0;
  }
  

  public override void CommandExecuted(Fennelia.Networking.ICommandResponse response) {
    if (response is CastBattleSpellCommand.Response castResponse && castResponse.CastResponse.Success) {
      _spellsCast++;

      // The fifth successful cast is the first to pass this check; every later cast passes it as
      // well.
      if (_spellsCast >= 5) {
        Complete();
      }
    } 
  }
}
}
