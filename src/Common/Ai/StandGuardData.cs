/*
 * Serializable registry entry for scripted AI that ties a team id and a commander id to a behavior
 * reference. TeamId wraps a serialized private field, which is what the registry's per-team lookup
 * compares.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class StandGuardData : IAiRegistryData
    {
        public int TeamId => _teamId;

        public int CommanderId;
        public AiBehaviorReference Behavior;

        [SerializeField]
        private int _teamId;

        /// <summary>
        /// Copies the team and commander ids and does not keep the state objects.
        /// </summary>
        public StandGuardData(ITeamState team, ICommanderState commander, AiBehaviorReference behavior)
            : this(team.Id, commander.Id, behavior) { }

        public StandGuardData(int teamId, int commanderId, AiBehaviorReference behavior)
        {
            _teamId = teamId;
            CommanderId = commanderId;
            Behavior = behavior;
        }
    }
}
