/*
 * Receives the end of a battle, with the client adventure facade and the battle result.
 */
namespace Analytics
{
    using SongsOfConquest.Client.Gamestate;
    using SongsOfConquest.Common.Battle;

    public interface IBattleEvents
    {
        void BattleEnded(IClientAdventureFacade adventureFacade, IBattleResult result);
    }
}
