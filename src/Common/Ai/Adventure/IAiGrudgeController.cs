namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Raises an AI team's grudge toward a team that takes a map entity from it.
    /// </summary>
    public interface IAiGrudgeController
    {
    }
}
