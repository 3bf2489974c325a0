/*
 * Declares a map entity component that offers AI actions for an interactor id, matching the method
 * on IAIMapEntity.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    public interface IAIMapEntityComponent : IMapEntityComponent
    {
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId);
    }
}
