/*
 * Map entity component that supplies sound keys for selection and deselection.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ISelectableComponent : IMapEntityComponent
    {
        string SelectSoundKey { get; }
        string DeselectSoundKey { get; }
    }
}
