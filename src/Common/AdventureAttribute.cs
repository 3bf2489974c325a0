using System;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Marks a music field whose choices are limited to adventure music, so editors list only the
    /// tracks meant for the adventure map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AdventureAttribute : Attribute
    {
    }
}
