// Stand-in for the DI container's error type: thrown for missing bindings, ambiguities and cycles.
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }
}
