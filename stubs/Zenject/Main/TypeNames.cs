// Stand-in helper for the DI container: readable type names for error messages.
using System;
using System.Linq;

namespace Zenject
{
    internal static class TypeNames
    {
        public static string Pretty(Type type)
        {
            if (type == null)
            {
                return "null";
            }
            if (!type.IsGenericType)
            {
                return type.Name;
            }
            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(Pretty)) + ">";
        }
    }
}
