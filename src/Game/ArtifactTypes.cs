namespace SongsOfConquest
{
    /// <summary>
    /// Identifies an artifact; the number is the artifact definition id.
    /// </summary>
    public enum ArtifactTypes
    {
        UndefinedPlaceholder = 0,
        AmuletOfMagicShield = 1,
        GuardianEmpathy = 2,
        MagusBelt = 3,
        RandomEvent5 = 4,
        TownPortalScroll = 5,
    }
}
