/*
 * Changes session state values (turn style, the HumanFightForHostile flag) or clears them.
 */
namespace Analytics
{
    using SongsOfConquest.Common;

    public interface IGameSessionState
    {
        void ChangeTurnStyle(TurnStyle turnStyle);
        void ChangeHumanFightForHostile(bool newValue);
        void Clear();
    }
}
