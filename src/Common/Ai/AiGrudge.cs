/*
 * Keeps one float per team id in a serializable list. Set overwrites the value of the first entry
 * with that id, or appends a new entry if there is none. Get reads that value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiGrudge
    {
        [Serializable]
        public class GrudgeEntry
        {
            [SerializeField] public int TeamId;
            [SerializeField] public float Value;
        }

        [SerializeField] private List<GrudgeEntry> grudges = new();

        public List<GrudgeEntry> Grudges => grudges;

        public void Set(int teamId, float value)
        {
            var grudge = Grudges.FirstOrDefault((g) => g.TeamId == teamId);
            if (grudge != null)
            {
                grudge.Value = value;
                return;
            }

            Grudges.Add(new GrudgeEntry { TeamId = teamId, Value = value });
        }

        /// <summary>
        /// A team with no entry reads as 1, so Get(5) before any Set(5, …) returns 1. The list is
        /// exposed, so if it holds duplicate ids, Get and Set both act on the first one.
        /// </summary>
        public float Get(int teamId) => Grudges.Where((g) => g.TeamId == teamId).Select((g) => g.Value).DefaultIfEmpty(1).First();
    }
}
