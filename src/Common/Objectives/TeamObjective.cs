/*
 * Pairs an objective with the team it belongs to; both are serialized private fields, set at
 * construction and exposed read-only.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Objectives
{
    [Serializable]
    public class TeamObjective
    {
        [SerializeField]
        private int _teamId;
        [SerializeField]
        private Objective _objective;

        public int teamId => _teamId;
        public Objective objective => _objective;

        public TeamObjective(int teamId, Objective objective)
        {
            _teamId = teamId;
            _objective = objective;
        }
        
        private TeamObjective Copy()
        {
            // Copies the inner objective through Objective.Copy, so the new pair does not share
            // it.
            return new TeamObjective(teamId, objective.Copy());
        }
    }
}
