/*
 * Supplies a team's objectives and raises added, updated and removed callbacks that carry a
 * TeamObjective; the added and removed callbacks also pass a bool. Rebuild is the provider's
 * refresh call.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Statistics;
using Unity.Mathematics;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Objectives
{
    public interface IObjectiveProvider
    {
        void Rebuild();
        IEnumerable<Objective> GetAllForTeam(int teamId);
        public Action<TeamObjective, bool>? OnObjectiveAdded { get; set; }
        public Action<TeamObjective>? OnObjectiveUpdated { get; set; }
        public Action<TeamObjective, bool>? OnObjectiveRemoved { get; set; }
    }
}
