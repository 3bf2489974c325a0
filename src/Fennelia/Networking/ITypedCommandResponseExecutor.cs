
namespace Fennelia.Networking
{
    /// <summary>
    /// An executor that names the response type it handles.
    /// </summary>
    public interface ITypedCommandResponseExecutor : ICommandResponseExecutor
    {
    }
}
