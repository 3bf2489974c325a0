/*
 * Map entity component holding a team id that can be reassigned.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITeamComponent : IMapEntityComponent
    {
        int TeamId { get; set; }
    }
}
