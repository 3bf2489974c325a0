namespace Fennelia.Utilities
{
    /// <summary>
    /// Outcome of an asynchronous request: whether it succeeded and a message (an error text,
    /// or the text the user entered).
    /// </summary>
    public class AsyncResponse
    {
        public bool Success { get; }

        public string Message { get; }

        public AsyncResponse(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public override string ToString()
        {
            return $"[{nameof(AsyncResponse)} {nameof(Success)}:{Success}, {nameof(Message)}:{Message}]";
        }
    }
}
