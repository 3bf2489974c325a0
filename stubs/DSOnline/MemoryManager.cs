// Stand-in for the telemetry SDK's memory manager: a process-wide instance that only tracks whether it is set up.
namespace DSOnline.CSharpIntegration
{
    public class MemoryManager
    {
        private static MemoryManager _instance;

        public bool IsConstructed { get; private set; }

        public static MemoryManager GetInstance()
        {
            return _instance ??= new MemoryManager();
        }

        public bool ConstructMemoryPool()
        {
            IsConstructed = true;
            return true;
        }

        public void Release()
        {
            IsConstructed = false;
            _instance = null;
        }
    }
}
