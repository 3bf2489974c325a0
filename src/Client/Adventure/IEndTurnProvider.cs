/*
 * Checks or attempts ending the turn, giving a message through out.
 */
namespace SongsOfConquest.Client.Adventure
{
    public interface IEndTurnProvider
    {
        EndTurnType CanEndTurn(out string message, bool isReady);
        void TryEndTurn(out string message, bool isReady);
    }
}
