
namespace Fennelia.Networking
{
    /// <summary>
    /// Untyped view of a request validator, used by the command processors.
    /// </summary>
    public interface ICommandRequestValidator
    {
        ValidationResult Validate(ICommandRequest request, int clientID, ValidationInfo info);
    }
}
