/*
 * Plain data holder pairing attacking and defending commander ids with a HostileJoinType value.
 */
using UnityEngine;
using SongsOfConquest.Common.Adventure.FightOrFlight;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnHostileOffersToJoinPayload
    {
        public int AttackingCommanderId;
        public int DefendingCommanderId;
        public HostileJoinType Type;
    }
}
