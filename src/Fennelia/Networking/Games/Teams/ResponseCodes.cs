namespace Fennelia.Networking.Games.Teams
{
    /// <summary>
    /// Outcome of a request to join a network team.
    /// </summary>
    public enum ResponseCodes
    {
        Ok = 0,
        Success = Ok,
        NoSuchTeam = 1,
        TeamTaken = 2,
    }
}
