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

        /// <summary>The examples as text; an enum type contributes all of its names.</summary>
        public string[] GetExampleValues()
        {
            var values = new System.Collections.Generic.List<string>();
            foreach (var example in Examples)
            {
                if (example is Type type && type.IsEnum)
                {
                    values.AddRange(Enum.GetNames(type));
                }
                else
                {
                    values.Add(Convert.ToString(example, System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            return values.ToArray();
        }
    }
}
