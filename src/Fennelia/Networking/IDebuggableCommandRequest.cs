namespace Fennelia.Networking
{
    /// <summary>
    /// A request that can describe its own content for logs.
    /// </summary>
    public interface IDebuggableCommandRequest : ICommandRequest
    {
        string GetDebugInfo();
    }
}
