/*
 * Represents a troop an army could contain: either an existing troop state or a bare reference to
 * a troop that is not yet recruited, in which case State stays null.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class PotentialArmyMember {
    public ITroopState State { get; }
    public TroopReference Reference { get; }

    public bool IsRecruitedByAnyone => State != null;

    public PotentialArmyMember(ITroopState state) {
      State = state;
      Reference = State.Reference;
    }

    public PotentialArmyMember(TroopReference reference) {
      Reference = reference;
    }

    public bool IsRecruitedBy(int parentId) {
      return IsRecruitedByAnyone && State.ParentId == parentId;
    }
  }
}
