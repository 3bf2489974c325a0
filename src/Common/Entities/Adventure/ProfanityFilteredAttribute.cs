/*
 * Marks string fields as profanity filtered; the attribute can only be placed on fields.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ProfanityFilteredAttribute : Attribute
    {
        
    }
}
