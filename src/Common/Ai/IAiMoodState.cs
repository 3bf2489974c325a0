/*
 * Both the current and the target mood are settable AiCommanderMoodContainer values.
 */
namespace SongsOfConquest.Common.Ai
{
	public interface IAiMoodState
	{
		AiCommanderMoodContainer CurrentMood { get; set; }
		AiCommanderMoodContainer TargetMood { get; set; }
	}
}
