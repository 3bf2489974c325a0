/*
 * Combines a map entity with a game action provider, and adds the AI actions available to a given
 * interactor id.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    public interface IAIMapEntity : IMapEntity, IGameActionProvider
    {
        IEnumerable<IAiAction> GetInteractionActions(int interactorId);
    }
}
