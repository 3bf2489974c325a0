/*
 * Declares message, question and text-input popups, each resolving asynchronously to an
 * AsyncResponse.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Menu.Popup
{
    public interface IPopup
    {
        /// <summary>
        /// factionIndex and teamColorId default to -1 and both sound keys to null when a caller
        /// passes none.
        /// </summary>
        Async<AsyncResponse> ShowMessage(string header, string message, string button, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
        /// <summary>
        /// Adds a negative button and an optional troop list to the message form.
        /// </summary>
        Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null, TroopReference[] troops = null);
        /// <summary>
        /// Takes optional prefill text and an input content type, Standard by default.
        /// </summary>
        Async<AsyncResponse> AskForInput(string header, string message, string positiveButton, string negativeButton, string inputTextPrepopulate = null, InputFieldContentType inputType = InputFieldContentType.Standard, int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null);
    }
}
