// Stand-in for the DI container's lifecycle hook: FixedTick() is called by the context's kernel for every IFixedTickable bound in its container.
namespace Zenject
{
    public interface IFixedTickable
    {
    }
}
