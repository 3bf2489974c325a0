using UnityEngine;

namespace SongsOfConquest
{
    /// <summary>
    /// Facts about this build and the machine it runs on. A build made on this machine has no
    /// cloud build record, so its branch and commit are empty.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>Where and from what source a build was made.</summary>
        public class BuildInfo
        {
            public string gitBranch;
            public string gitHash;
        }

        private static readonly BuildInfo LocalBuild = new BuildInfo { gitBranch = string.Empty, gitHash = string.Empty };

        public static string Version => Application.version;

        public static BuildInfo CloudBuildInfo => LocalBuild;

        public static BatteryStatus batteryStatus => UnityEngine.SystemInfo.batteryStatus;
    }
}
