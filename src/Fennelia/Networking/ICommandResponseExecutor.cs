namespace Fennelia.Networking
{
    /// <summary>
    /// Applies a response on one peer. Commands may implement this directly for the responses of
    /// their container, or derive from AbstractCommandResponseExecutor for one response type.
    /// </summary>
    public interface ICommandResponseExecutor
    {
        void Execute(ICommandResponse response, ExecutorInfo info);
    }
}
