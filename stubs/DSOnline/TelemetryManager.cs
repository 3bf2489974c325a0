// Stand-in for the telemetry SDK's manager: hands out telemetry instances that keep their events in memory.
namespace DSOnline.CSharpIntegration
{
    public class TelemetryManager
    {
        private static TelemetryManager _instance;

        public static TelemetryManager GetInstance()
        {
            return _instance ??= new TelemetryManager();
        }

        public Telemetry CreateTelemetryInstance()
        {
            return new Telemetry();
        }

        public void Release()
        {
            _instance = null;
        }
    }
}
