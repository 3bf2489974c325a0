/*
 * Commander usage kinds with explicit values; Playable, Default and Standard alias Normal, which
 * is 0.
 */
namespace SongsOfConquest
{
    public enum CommanderUsageType
    {
        Normal = 0,
        AsHostile = 1,
        AsRandomHostile = 5,
        AsMapEntity = 2,
        AsFake = 3,
        Campaign = 4,
        Playable = Normal,
        Default = Normal,
        Standard = Normal,
    }
}
