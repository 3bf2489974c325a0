/*
 * Builds game actions for a map entity or a commander id, resolving through a Zenject container,
 * and states which claim states it applies to.
 */
using SongsOfConquest.Common.Entities;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public interface IScriptableObjectActionProvider
    {
        MapEntityClaimState AllowedForStates { get; }

        IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity);

        IGameAction[] GetCommanderActions(DiContainer container, int commanderId);
    }
}
