/*
 * Kinds of penalty effect, numbered explicitly from zero through four.
 */
namespace SongsOfConquest.Common.Penalties
{
    public enum RuntimePenaltyType
    {
        LoseResource = 0,
        DestroyOwnedBuilding = 1,
        CreateHostile = 2,
        CreateRandomHostile = 3,
        ReduceRecruitmentPool = 4,
    }
}
