/*
 * Combines a map entity with a game action provider for the client. Interact and Select return a
 * bool and hand back validation results through out parameters.
 */
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public interface IClientMapEntity : IMapEntity, IGameActionProvider
    {
        bool Interact(int interactorId, Vector2Int interactionPoint, out IEnumerable<MapEntityValidationResult> validations);

        bool Select(int teamId, out MapEntityValidationResult[] validations);
    }
}
