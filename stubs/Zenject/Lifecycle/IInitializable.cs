// Stand-in for the DI container's lifecycle hook: Initialize() is called by the context's kernel for every IInitializable bound in its container.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }
}
