namespace Fennelia.Networking
{
    /// <summary>
    /// Marks a class that groups one command: its nested Request, RequestValidator,
    /// ResponseBuilder, Response and ResponseExecutor types. The command processors find the
    /// handlers of a request or response by looking at the nested types of its declaring
    /// container.
    /// </summary>
    public interface ICommandContainer
    {
    }
}
