/*
 * Every research definition as a read-only list, plus lookup by ushort id.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Research
{
    public interface IResearchManifest
    {
        IReadOnlyList<IResearchDefinition> All { get; }

        IResearchDefinition GetDefinition(ushort Id);
    }
}
