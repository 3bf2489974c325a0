/*
 * AI game phases; None (0) is the default, and the preferences command treats it as unset.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public enum AiGamePhase
    {
        None,
        Early,
        Mid,
        Late
    }
}
