using System.Collections.Generic;
using SongsOfConquest.Common.Battle.Triggers;
using SongsOfConquest.Data;
using SongsOfConquest.Data.Triggers;

#nullable enable

namespace SongsOfConquest.Common.Triggers
{
    /// <summary>
    /// Trigger containers in serialized form for the map.
    /// </summary>
    public interface ITriggerProvider
    {
        List<SerializedTriggerContainer> SerializedTriggerContainers{get;}
    }
}
