/*
 * Fog affectable with an id, team id, view radius, active flag and minimap visibility.
 */
namespace SongsOfConquest.Client.Adventure
{
    public interface IFogActor : IFogAffectable
    {
        int Id { get; }
        int TeamId { get; }
        float ViewRadius { get; }
        bool IsActive { get; }
        bool IsVisibleOnMinimap { get; }
    }
}
