using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// Runs the start's frames until a condition holds, for at most 10 seconds.
    /// </summary>
    internal static class Frames
    {
        public static void Until(Dictionary<string, SceneContext> contexts, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Host.Program.Frame(contexts);
                Thread.Sleep(1);
            }
            Assert.True(done());
        }
    }
}
