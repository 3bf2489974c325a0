/*
 * Exposes the serialized trigger containers as a mutable list.
 */
using System.Collections.Generic;

#nullable enable

namespace SongsOfConquest.Common.Triggers
{
    public interface ITriggerProvider
    {
        List<SerializedTriggerContainer> SerializedTriggerContainers{get;}
    }
}
