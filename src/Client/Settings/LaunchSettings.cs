using System;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>
    /// Options read from the command line the game was started with.
    /// </summary>
    public class LaunchSettings : ILaunchSettings
    {
        public const string EnableAiDataDumpArgument = "-enableAiDataDump";
        public const string ElastisearchHostArgument = "-elasticsearchHost";

        public LaunchSettings(string[] commandLineArguments)
        {
            var arguments = commandLineArguments ?? Array.Empty<string>();
            ElastisearchHost = string.Empty;
            for (var i = 0; i < arguments.Length; i++)
            {
                if (string.Equals(arguments[i], EnableAiDataDumpArgument, StringComparison.OrdinalIgnoreCase))
                {
                    EnableAiDataDump = true;
                }
                else if (string.Equals(arguments[i], ElastisearchHostArgument, StringComparison.OrdinalIgnoreCase) && i + 1 < arguments.Length)
                {
                    ElastisearchHost = arguments[++i];
                }
            }

            // Reporting needs somewhere to report to; the flag alone does not turn it on.
            EnableAiDataDump &= !string.IsNullOrEmpty(ElastisearchHost);
        }

        public bool EnableAiDataDump { get; }

        public string ElastisearchHost { get; }
    }
}
