namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// A part of an entity's view that shows the owning team's colour; Color is the team colour
    /// index.
    /// </summary>
    public interface ITeamColorNode
    {
        int Color { set; }
    }
}
