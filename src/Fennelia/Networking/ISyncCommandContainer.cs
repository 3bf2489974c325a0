namespace Fennelia.Networking
{
    /// <summary>
    /// A command container whose responses carry state synchronisation data (state snapshots,
    /// sync progress). It is handled like any other container.
    /// </summary>
    public interface ISyncCommandContainer : ICommandContainer
    {
    }
}
