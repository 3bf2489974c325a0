namespace SongsOfConquest.Common.Spells
{
    /// <summary>
    /// How a spell takes effect.
    /// </summary>
    public enum SpellEffectType
    {
        AddBacteria = 0,
        Teleport = 1,
        Summon = 2,
    }
}
