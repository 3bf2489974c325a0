/*
 * Serializable payload holding the id of the commander in the dialogue interaction.
 */
using System;

namespace SongsOfConquest.Common.Dialogue
{
    [Serializable]
    public class DialogueInteractionPayload
    {
        public int InteractingCommanderId;
    }

}
