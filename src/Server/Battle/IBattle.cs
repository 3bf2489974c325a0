/*
 * Gives access to a battle through its shared facade.
 */
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Server.Battle
{
    public interface IBattle
    {
        ICommonBattleFacade Facade { get; }
    }
}
