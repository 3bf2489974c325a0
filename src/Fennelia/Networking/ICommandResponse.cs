namespace Fennelia.Networking
{
    /// <summary>
    /// A state change built by the server from a request, executed on the server and the clients.
    /// </summary>
    public interface ICommandResponse
    {
    }
}
