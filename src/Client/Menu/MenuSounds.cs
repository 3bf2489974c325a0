/*
 * Names menu sound effects with fixed values 1 to 8, and None as 0.
 */
namespace SongsOfConquest.Client.Menu
{
    public enum MenuSounds
    {
        None = 0,
        Click = 1,
        Select = 2,
        SliderIncrease = 3,
        SliderDecrease = 4,
        Hover = 5,
        ClickGameButton = 6,
        ClickMenuButton = 7,
        Cancel = 8,
    }
}
