namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a commander's skill pool; the number is the skill pool definition id.
    /// </summary>
    public enum SkillPoolTypes : ushort
    {
        Custom = 0
    }
}
