/*
 * A unique-id provider that also exposes its artifact states as a List.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common
{
    public interface IArtifactProvider : IUniqueIdProvider
    {
        List<IArtifactState> Artifacts { get; }
    }
}
