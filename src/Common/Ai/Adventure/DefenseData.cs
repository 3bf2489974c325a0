/*
 * Describes a location's defence as two Entry records, one for inside and one for outside, each
 * holding whether it is guarded, its threat payload and its guardian commanders.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class DefenseData
    {
        public Entry Inside { get; }
        public Entry Outside { get; }

        public DefenseData(Entry inside, Entry outside)
        {
            Inside = inside;
            Outside = outside;
        }
        
        public class Entry
        {
            public Entry(bool isGuarded, ThreatLevelPayload threat, IEnumerable<ICommanderState> guardians = null)
            {
                IsGuarded = isGuarded;
                Threat = threat;
                // A null guardian list becomes an empty sequence, so readers can enumerate
                // Guardians without null checks.
                Guardians = guardians ?? Enumerable.Empty<ICommanderState>();
            }
            
            public bool IsGuarded { get; }

            public ThreatLevelPayload Threat { get; }

            public IEnumerable<ICommanderState> Guardians { get; }
        }
    }
}
