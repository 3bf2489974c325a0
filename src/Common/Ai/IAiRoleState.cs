/*
 * Settable holder for the role picked for an AI commander.
 */
namespace SongsOfConquest.Common.Ai
{
	public interface IAiRoleState
	{
		AiRole SelectedRole { get; set; }
	}
}
