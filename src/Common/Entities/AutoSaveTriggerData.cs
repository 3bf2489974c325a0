/*
 * Serializable autosave trigger entry that holds no settings.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class AutoSaveTriggerData
    {
        
    }
}
