namespace SongsOfConquest.Common.GameActions
{
    /// <summary>
    /// Id of a game action category; the number is the Id of its category definition in the
    /// category manifest.
    /// </summary>
    public enum GameActionCategoryType : ushort
    {
    }
}
