/*
 * Maps each of four menu colors to a ColorCollection through one lookup.
 */
namespace SongsOfConquest.Client.Menu
{
    public interface IMenuColorCollection
    {
        ColorCollection Get(MenuColor color);
    }

    public enum MenuColor
    {
        Red,
        Green,
        Blue,
        Orange
    }
}
