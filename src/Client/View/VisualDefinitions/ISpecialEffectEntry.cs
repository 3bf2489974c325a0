/*
 * Identifies a special effect by a 16-bit unsigned Id.
 */
namespace SongsOfConquest.Client.View.VisualDefinitions
{
    public interface ISpecialEffectEntry
    {
        public ushort Id { get; }
    }
}
