
/*
 * Team color source giving neutral colors, colors by index, a count and owned colors.
 */
namespace SongsOfConquest.Common.Gamestate
{
    public interface ITeamColorManifest
    {
        ColorCollection NeutralColor { get; }

        ColorCollection GetTeamColor(int index);
        
        int Count { get; }

        int[] GetOwnedTeamColors();
    }
}
