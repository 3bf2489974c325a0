namespace SongsOfConquest.Client.Adventure.Commander
{
    /// <summary>
    /// How each figure of a neutral army is placed: the settings object maps a figure's index to
    /// its offset, flip and tint.
    /// </summary>
    public interface INeutralArmySettings
    {
        NeutralArmyTroopSetting GetSettings(int index);
    }
}
