/*
 * Returns an int id; the team, troop, research and partnership providers inherit it.
 */
namespace SongsOfConquest.Common
{
    public interface IUniqueIdProvider
    {
        int GenerateUniqueId();
    }
}
