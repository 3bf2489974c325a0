/*
 * AI movement modes: Roaming, the default value 0, or Focused.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    public enum AiMovementMode
    {
        Roaming,
        Focused
    }
}
