/*
 * Keeps one income entry per team and creates it the first time that team is asked for, so
 * GetTeamIncome never returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
    [Serializable]
    public class IncomeRegistry : IIncomeRegistry
    {
        [SerializeField]
        private List<IncomeRegistryTeamEntry> _teamEntries = new List<IncomeRegistryTeamEntry>();

        public IIncomeRegistryTeamEntry GetTeamIncome(int teamId)
        {
            // SingleOrDefault would throw on duplicate team ids, which the create-on-miss path
            // never adds.
            var entry = _teamEntries.SingleOrDefault(x => x.TeamId == teamId);
            if (entry == null)
            {
                entry = new IncomeRegistryTeamEntry(teamId);
                _teamEntries.Add(entry);
            }

            return entry;
        }
    }
}
