// Stand-in for the telemetry SDK's online-platform hookup, offline: initialization is recorded, no platform is contacted.
namespace DSOnline.CSharpIntegration
{
    public class OnlinePlatformManager
    {
        private static OnlinePlatformManager _instance;

        public bool IsInitialized { get; private set; }

        public static OnlinePlatformManager GetInstance()
        {
            return _instance ??= new OnlinePlatformManager();
        }

        public bool Initialize(bool external)
        {
            IsInitialized = true;
            return true;
        }
    }
}
