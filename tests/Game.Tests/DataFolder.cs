using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    /// <summary>
    /// Points the engine stand-in's storage at the tests' own folder before anything reads it, so the
    /// tests neither read nor change the user's games, campaign progress and stats.
    /// </summary>
    internal static class DataFolder
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("ENGINE_STANDIN_DATA", Path.Combine(AppContext.BaseDirectory, "engine-standin"));
        }
    }
}
