/*
 * Exposes a settable callback that takes a payload describing changed preferences.
 */
using System;

namespace SongsOfConquest.Common.Ai.Adventure
{
    using SongsOfConquest;
    using SongsOfConquest.Common;

    public interface IPreferenceController
    {
        
        Action<OnPreferencesChangedPayload> OnPreferencesChanged { get; set; }
        
    }
}
