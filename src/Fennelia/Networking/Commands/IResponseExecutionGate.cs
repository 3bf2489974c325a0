namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Lets a client hold back queued responses, for example while the view still shows the
    /// effect of the previous one. The client's processor asks before executing each queued
    /// response and keeps it (and every later one) queued while the answer is false.
    /// </summary>
    public interface IResponseExecutionGate
    {
        bool CanExecute(ICommandResponse response);
    }
}
