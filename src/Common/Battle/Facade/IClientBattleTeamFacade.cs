namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleTeam-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface IClientBattleTeamFacade : ICommonBattleTeamFacade
    {
        /// <summary>
        /// Client-side team queries.
        /// </summary>
        bool IsCurrentLocal { get; }
        bool GetIsLocal(int id);
        string GetName(int id);
        int LocalTeamIdInControl { get; }
    }
}
