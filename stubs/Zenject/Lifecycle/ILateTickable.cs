// Stand-in for the DI container's lifecycle hook: LateTick() is called by the context's kernel for every ILateTickable bound in its container.
namespace Zenject
{
    public interface ILateTickable
    {
        void LateTick();
    }
}
