/*
 * Declares asynchronous resolution of persona information for a dialogue interaction payload and
 * entry.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Dialogue
{
	public interface IDialoguePersonaManager
	{
		Async<PersonaInformationPayload> GetPersonaInformation(DialogueInteractionPayload payload, DialogueDefinitionEntry dialogueEntry);
	}
}
