// Stand-in for the DI container's lifecycle hook: Tick() is called by the context's kernel for every ITickable bound in its container.
namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }
}
