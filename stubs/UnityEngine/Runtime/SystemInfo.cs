// Stand-in for the game engine's UnityEngine API: hardware information from the running machine.
using System;

namespace UnityEngine {
    public static class SystemInfo {
        /// <summary>
        /// These are fixed values here; Unity reports the real graphics device and its memory.
        /// </summary>
        public static string graphicsDeviceName => "None";

        public static int graphicsMemorySize => 0;

        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();

        public static int processorCount => Environment.ProcessorCount;

        public static int processorFrequency => 0;

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
    }

    public enum BatteryStatus {
        Unknown = 0,
        Discharging = 2,
    }
}
