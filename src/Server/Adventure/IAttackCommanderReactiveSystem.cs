/*
 * Holds two settable callbacks, one for waiting on human troop placement and one for when that
 * placement is completed.
 */
using System;

namespace SongsOfConquest.Server.Adventure
{
    public interface IAttackCommanderReactiveSystem
    {
        Action WaitingForHumanTroopPlacement { get; set; }
        Action HumanTroopPlacementCompleted { get; set; }
    }
}
