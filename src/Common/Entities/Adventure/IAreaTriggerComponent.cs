/*
 * Map entity component exposing a trigger identifier and its list of trigger data entries.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IAreaTriggerComponent : IMapEntityComponent, IDisposable
    {
        string TriggerIdentifier { get; }

        List<TriggerData> TriggerData { get; }
    }
}
