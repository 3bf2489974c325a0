using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// High-level popups. Each one completes asynchronously with the user's answer.
    /// </summary>
    public interface ISystemPopups
    {
        Async<AsyncResponse> ShowMessage(string message, string confirmButton);
        Async<AsyncResponse> ShowMessage(string header, string message, string confirmButton);
        
        Async<AsyncResponse> AskQuestion(string message, string positiveButton, string negativeButton);
        Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton);

        /// <summary>A question whose answer input is taken at the given input layer.</summary>
        Async<AsyncResponse> AskQuestion(string message, string positiveButton, string negativeButton, InputManagement.InputLevel inputLevel);
        
        /// <summary>
        /// Read the entered text from the response once it completes.
        /// </summary>
        Async<AsyncResponse> AskForInput(string message, string confirmButton, string cancelButton);
        Async<AsyncResponse> AskForInput(string header, string message, string positiveButton, string cancelButton);

        /// <summary>
        /// A question answered at the given input layer; left unanswered for timeoutSeconds, it
        /// completes as declined.
        /// </summary>
        Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton, float timeoutSeconds, InputManagement.InputLevel inputLevel);
    }
}
