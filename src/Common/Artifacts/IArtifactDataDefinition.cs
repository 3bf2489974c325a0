/*
 * Holds the gameplay data of one artifact definition: id, slot, category, power, bacteria
 * references, action and content profile.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.ArtifactActions;

namespace SongsOfConquest.Common.Artifacts
{
    public interface IArtifactDataDefinition
    {
        /// <summary>
        /// The id is a ushort, so it ranges from 0 to 65535.
        /// </summary>
        ushort Id { get; }
        ArtifactSlot Slot { get; }
        ArtifactCategory Category { get; }
        int Power { get; }
        List<ArtifactBacteriaRef> Bacterias { get; }
        IArtifactAction Action { get; }
        ContentProfileType ContentProfile { get; }
    }
}
