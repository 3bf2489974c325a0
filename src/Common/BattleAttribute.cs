using System;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Marks a music field whose choices are limited to battle music, so editors list only the
    /// tracks meant for the battle map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BattleAttribute : Attribute
    {
    }
}
