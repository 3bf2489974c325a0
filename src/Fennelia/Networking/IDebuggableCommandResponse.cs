namespace Fennelia.Networking
{
    /// <summary>
    /// A response that can describe its own content for logs.
    /// </summary>
    public interface IDebuggableCommandResponse : ICommandResponse
    {
        string GetDebugInfo();
    }
}
