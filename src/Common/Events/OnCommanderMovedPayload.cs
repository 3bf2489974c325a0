/*
 * Plain data holder with a commander state, a PathNode array and two flags; its fields use
 * lowercase names.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnCommanderMovedPayload
    {
        public global::SongsOfConquest.Common.Gamestate.ICommanderState commander;
        public global::Fennelia.Pathfinding.PathNode[] path;
        public bool wasStopped;
        public bool cameraIgnore;
    }
}
