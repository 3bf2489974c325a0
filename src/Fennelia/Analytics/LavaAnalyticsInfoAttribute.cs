using System;

namespace Fennelia.Analytics
{
    /// <summary>
    /// Example values of an analytics field: literal values, or an enum type whose names are the
    /// possible values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class LavaAnalyticsInfoAttribute : Attribute
    {
        public object[] Examples { get; }

        public LavaAnalyticsInfoAttribute(params object[] examples)
        {
            Examples = examples ?? new object[0];
        }
    }
}
