/*
 * AI urgency levels ordered Low, Medium, Critical, with values 0 to 2.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    public enum AiUrgency
    {
        Low,
        Medium,
        Critical
    }
}
