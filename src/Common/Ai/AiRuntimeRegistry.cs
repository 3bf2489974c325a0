/*
 * Keeps a plain list of per-team scripted AI data and defines BlockedMovementData, which holds one
 * team's set of blocked tile positions. The list accepts duplicates, and Remove drops only the
 * first match.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    public class AiDataRegistry
    {
        private List<IAiScriptedData> _entries = new List<IAiScriptedData>();
        
        public void Add(IAiScriptedData entry)
        {
            _entries.Add(entry);
        }

        public void Remove(IAiScriptedData entry)
        {
            _entries.Remove(entry);
        }

        public IEnumerable<T> GetForTeam<T>(int teamId) where T : IAiScriptedData
        {
            // The type check is an exact runtime match, so subclasses of T are left out. The query
            // is lazy, so it reads the list only when it is enumerated.
            return _entries
                .Where(x => x.Team.Id == teamId && x.GetType() == typeof(T))
                .Cast<T>();
        }
    }

    [UsedImplicitly]
    public class BlockedMovementData : IAiScriptedData, IAiRegistryData
    {
        public ITeamState Team { get; }
        public int TeamId => Team.Id;
        public HashSet<Vector2Int> BlockedPositions;
        
        public BlockedMovementData(ITeamState team, HashSet<Vector2Int> blockedPositions)
        {
            Team = team;
            BlockedPositions = blockedPositions;
        }
    }
}
