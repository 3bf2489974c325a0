/*
 * Outcome of IEndTurnProvider.CanEndTurn: impossible, possible with an exception, or possible.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum EndTurnType
    {
        NotPossible,
        PossibleWithException,
        Possible,
    }
}
