// Stand-in for the DI container's helper library: checks that throw when a condition does not hold.
using System;

namespace ModestTree
{
    public static class Assert
    {
        public static void That(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Assert hit! " + message);
            }
        }
    }
}
