namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Lets a client hold back queued responses while the view still shows the previous one.
    /// </summary>
    public interface IResponseExecutionGate
    {
        bool CanExecute(ICommandResponse response);
    }
}
