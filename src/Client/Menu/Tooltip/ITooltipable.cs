namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// Something on screen that shows a details tooltip while hovered.
    /// </summary>
    public interface ITooltipable
    {
    }
}
