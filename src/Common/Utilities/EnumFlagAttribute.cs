using System;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>Marks an enum field whose value is a combination of flags, to be edited as a set of checkboxes.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumFlagAttribute : Attribute
    {
    }
}
