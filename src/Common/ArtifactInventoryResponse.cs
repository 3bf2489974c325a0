/*
 * Outcome of an artifact inventory attempt: success, full or incompatible.
 */
namespace SongsOfConquest.Common
{
    public enum ArtifactInventoryResponse
    {
        Success,
        Full,
        Incompatible
    }
}
