namespace Fennelia.Utilities
{
    /// <summary>
    /// Outcome of an asynchronous request that yields a value on success.
    /// </summary>
    public class AsyncResponse<T> : AsyncResponse
    {
        public T Value { get; }

        public AsyncResponse(bool success, T value, string message) : base(success, message)
        {
            Value = value;
        }
    }
}
