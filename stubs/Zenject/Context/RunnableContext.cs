// Stand-in for the DI container's runnable context: Run() installs and resolves once.
namespace Zenject
{
    public abstract class RunnableContext : Context
    {
        public bool Initialized { get; private set; }

        protected void Run()
        {
            if (Initialized)
            {
                return;
            }
            Initialized = true;
            RunInternal();
        }

        protected abstract void RunInternal();
    }
}
