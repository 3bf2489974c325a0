/*
 * Kinds of AI plan entry: building, upgrade or research; Building is 0.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    public enum AiPlanEntryType
    {
        Building,
        Upgrade,
        Research
    }
}
