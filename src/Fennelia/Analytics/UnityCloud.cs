namespace Fennelia.Analytics
{
    /// <summary>The analytics environment the game reports to, chosen at start-up.</summary>
    public static class UnityCloud
    {
        public static string EnvironmentName { get; private set; }

        public static string EnvironmentId { get; private set; }

        public static void Initialize(string environmentName, string environmentId)
        {
            EnvironmentName = environmentName;
            EnvironmentId = environmentId;
        }
    }
}
