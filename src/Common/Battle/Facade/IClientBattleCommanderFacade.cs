using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleCommander-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface IClientBattleCommanderFacade : ICommonBattleCommanderFacade
    {
        string GetName(int id);
        string GetShortName(int id);
        IDetails GetDetails(int id);
    }
}
