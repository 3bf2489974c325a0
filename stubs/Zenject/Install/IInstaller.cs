// Stand-in for the DI container's installer contract: something that adds bindings to a container.
namespace Zenject
{
    public interface IInstaller
    {
    }
}
