// Stand-in for the telemetry SDK's network layer, offline: it can be initialized, but nothing is ever sent.
namespace DSOnline.CSharpIntegration
{
    public class HTTPManager
    {
        private static HTTPManager _instance;

        public bool IsInitialized { get; private set; }

        public static HTTPManager GetInstance()
        {
            return _instance ??= new HTTPManager();
        }

        public bool Initialize(bool external)
        {
            IsInitialized = true;
            return true;
        }
    }
}
