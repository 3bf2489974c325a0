/*
 * Serializable settings for an AI selector. It holds an array of entries and a game phase. Each
 * entry is a preference together with the predicaments under which it is prioritized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiSelectorState
    {
        [Serializable]
        public class Entry
        {
            [SerializeField] private Preference _preference;
            [SerializeField] private List<Predicament> _predicament;

            public Preference Preference { get => _preference; }
            public IEnumerable<Predicament> PrioritizeIf { get => _predicament; }

            public Entry(Preference preference, IEnumerable<Predicament> predicament = null)
            {
                _preference = preference;
                // ToList copies the given sequence, and a null argument becomes an empty list, so
                // PrioritizeIf is not null after construction.
                _predicament = predicament?.ToList() ?? new List<Predicament>();
            }
        }

        /// <summary>
        /// Lets data saved under the old field name _preferences still load into entries.
        /// </summary>
        [FormerlySerializedAs("_preferences")]
        [SerializeField] Entry[] entries = Array.Empty<Entry>();
        public Entry[] Entries { get => entries; set => entries = value; }

        [SerializeField] private AiGamePhase _phase;
        public AiGamePhase Phase { get => _phase; set => _phase = value; }
    }
}
