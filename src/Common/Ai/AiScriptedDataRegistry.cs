/*
 * Stores scripted AI registry entries in the AI section of the injected adventure state rather
 * than in this object, so the entries live with that state and every operation reads and writes
 * that shared list directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiScriptedDataRegistry : IAiDataRegistry
    {
        private List<IAiRegistryData> Entries => _adventureState.Ai.ScriptedDataRegistryEntries;

        [Inject]
        private IAdventureState _adventureState;

        public bool IsEmpty()
        {
            return !Entries.Any();
        }

        public void Add(IAiRegistryData entry)
        {
            Entries.Add(entry);
        }

        public void Remove(IAiRegistryData entry)
        {
            Entries.Remove(entry);
        }

        public void Clear()
        {
            Entries.Clear();
        }

        /// <summary>
        /// Matches the exact runtime type, so an entry whose class derives from T is not returned
        /// for T.
        /// </summary>
        public IEnumerable<T> GetForTeam<T>(int teamId)
            where T : IAiRegistryData
        {
            return Entries
                .Where(x => x.TeamId == teamId && x.GetType() == typeof(T))
                .Cast<T>();
        }
    }
}
