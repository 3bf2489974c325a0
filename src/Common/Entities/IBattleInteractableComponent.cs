/*
 * Declares a battle component that exposes interaction points both as local offsets and as
 * calculated points.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public interface IBattleInteractableComponent : IMapEntityComponent
    {
        public Vector2Int[] LocalInteractionPoints { get; }

        public Vector2Int[] CalculatedInteractionPoints { get; }
    }
}
