/*
 * Serializable scripted-AI registry entry that ties a team id and a commander id to a behavior
 * reference. TeamId, which the registry filters on, is exposed read-only from a serialized private
 * field.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class KeepGivenTroopsData : IAiRegistryData
    {
        public int TeamId => _teamId;

        public int CommanderId;
        public AiBehaviorReference Behavior;

        [SerializeField]
        private int _teamId;

        /// <summary>
        /// Copies only the ids, so the entry keeps no reference to the team or commander state.
        /// </summary>
        public KeepGivenTroopsData(ITeamState team, ICommanderState commander, AiBehaviorReference behavior)
            : this(team.Id, commander.Id, behavior) { }

        public KeepGivenTroopsData(int teamId, int commanderId, AiBehaviorReference behavior)
        {
            _teamId = teamId;
            CommanderId = commanderId;
            Behavior = behavior;
        }
    }
}
