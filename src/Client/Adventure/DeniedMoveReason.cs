/*
 * Reasons a move request is refused, passed to IAdventureMenuSystem.HandleDeniedMove.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum DeniedMoveReason
    {
        OutOfMovement,
        BattlefieldIsOccupied,
        NotYourTurn,
        NoPath,
        Unexplored,
        SimTurnsLocked,
    }
}
