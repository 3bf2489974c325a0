/*
 * Carries a health change amount, with the resulting health both as an integer and as a float
 * percentage.
 */
namespace SongsOfConquest.Common.Entities
{
    public struct HealthChangePayload
    {
        public int Change;
        public int ResultingHealth;
        public float ResultingHealthPercent;
    }
}
