
/*
 * Returns the troop ability definition for a ushort id.
 */
namespace SongsOfConquest.Common
{
    public interface ITroopAbilityManifest
    {
        ITroopAbilityDefinition GetDefinition(ushort Id);
    }
}
