namespace Fennelia.Networking
{
    /// <summary>
    /// Marks a class that groups one command's nested Request, RequestValidator, ResponseBuilder,
    /// Response and ResponseExecutor types.
    /// </summary>
    public interface ICommandContainer
    {
    }
}
