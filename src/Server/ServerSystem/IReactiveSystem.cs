/*
 * Server system with handlers for executed responses, updates, late updates and battle exit, plus
 * a SortOrder value.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Server.ServerSystem
{
    public interface IReactiveSystem
    {
        int SortOrder { get; }

        void HandleResponseExecuted(ICommandResponse r);
        void HandleUpdate();
        void HandleLateUpdate();
        void HandleBattleExit();
    }
}
