using System;

namespace Fennelia.Analytics
{
    /// <summary>Describes an analytics event or one of its fields for the people reading the data.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class LavaAnalyticsCommentAttribute : Attribute
    {
        public string Comment { get; }

        public LavaAnalyticsCommentAttribute(string comment)
        {
            Comment = comment;
        }
    }
}
