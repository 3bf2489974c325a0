// Stand-in for the DI container's helper library: marks members that must be kept even though nothing calls them directly.
using System;

namespace ModestTree.Util
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
