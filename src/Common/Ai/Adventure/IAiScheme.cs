/*
 * An AI scheme exposes a mutable list of its scheme entries.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public interface IAiScheme
    {
        List<AiSchemeEntry> Entries { get; }
    }
}
