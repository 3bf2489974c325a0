/*
 * Declares a manifest of all dialogue personas, with lookup by ushort id.
 */
namespace SongsOfConquest.Common.Dialogue
{
	public interface IDialoguePersonaManifest
	{
		IDialoguePersonaDefinition[] All { get; }

		IDialoguePersonaDefinition GetDefinition(ushort Id);
	}
}
