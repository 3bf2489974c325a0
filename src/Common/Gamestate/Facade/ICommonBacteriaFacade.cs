/*
 * Finds a bacteria owner by state id and Type, and an owner's team.
 */
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Gamestate.Facade {
    public interface ICommonBacteriaFacade {
        IBacteriaOwner GetOwner(int stateId, System.Type type);
        int GetTeamIdForOwner(IBacteriaOwner owner);
    }
}
