/*
 * Pairs a map entity with an integer cost. Both fields are public, mutable and unvalidated.
 */
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class TeleportPathNode
    {
        public IMapEntity Entity;
        public int Cost;
    }
}
