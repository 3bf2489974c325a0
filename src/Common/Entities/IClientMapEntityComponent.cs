/*
 * Declares a client component that reacts to interaction at a point and to selection by a team.
 */
namespace SongsOfConquest.Common.Entities
{
    public interface IClientMapEntityComponent : IMapEntityComponent
    {
        void Interact(int interactorId, UnityEngine.Vector2Int interactionPoint);

        void Select(int teamId);
    }
}
