namespace Fennelia.Networking
{
    /// <summary>
    /// A request to change game state. It is validated and turned into responses by the server.
    /// </summary>
    public interface ICommandRequest
    {
    }
}
