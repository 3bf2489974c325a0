/*
 * Checks that an artifact's Power lies within the given range, with both min and max counting as
 * inside.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Artifacts {
    public static class ArtifactDataDefinitionExtensions {
        public static bool IsWithinPowerRange(this IArtifactDataDefinition definition, MinMax powerRange) {
            return definition.Power >= powerRange.min && definition.Power <= powerRange.max;
        }
    }
}
