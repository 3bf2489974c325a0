using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common
{
	/// <summary>
	/// Completes after the given spell has been cast the required number of times in succession;
	/// a cast of any other spell starts the count again.
	/// </summary>
	public class SpellSuccessionAchievementTracker : AbstractAchievementTracker
	{
		private readonly SpellTypes _spell;
		private readonly int _casts;
		private int _currentCount;

		public SpellSuccessionAchievementTracker(IAchievementManager achievementManager,
			AchievementName achievementName, int amountOfCasts, SpellTypes spell)
			: base(achievementManager, achievementName)
		{
			_casts = amountOfCasts;
			this._spell = spell;
		}

		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			_currentCount = 0;
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			var castResponse = response as CastBattleSpellCommand.Response;

			if (castResponse == null)
				return;

			if (castResponse.Spell != _spell)
			{
				Reset();
				return;
			}

			_currentCount++;
			if (_currentCount >= _casts)
			{
				Complete();
			}
		}
	}
}
