/*
 * Analytics contract for reporting a finished battle and its result.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;

namespace Analytics.Events
{
    public interface IBattleEvents
    {
        void BattleEnded(IGame game, IBattleResult result);
    }
}
