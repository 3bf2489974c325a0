/*
 * Shared base that binds random-map stamp data to the map entity component framework, with no
 * logic of its own.
 */
namespace SongsOfConquest.Common.Entities
{
    public abstract class CommonRandomMapStampComponent : AbstractMapEntityComponent<
        RandomMapStampComponentOverrideableData,
        EmptyMapEntityComponentStaticData,
        IRandomMapStampComponent>,
        IRandomMapStampComponent
    {
    }
}
