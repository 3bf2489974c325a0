/*
 * A pair of readonly fields, a success flag and a message, which only the constructor sets and
 * nothing can change afterwards.
 */
namespace Fennelia.Networking
{
    /// <summary>
    /// Outcome of a connection attempt.
    /// </summary>
    public struct ConnectionResult
    {
        public readonly bool success;
        public readonly string message;

        public ConnectionResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }
    }
}
