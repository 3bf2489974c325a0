/*
 * Shows a commander's dialogue line from a text key.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Adventure
{
    public interface IDialogue
    {
        void ShowDialogue(ICommanderState commander, string textKey);
    }
}
