/*
 * Stores a commander's destination tile and whether one is set. Set records both, while clearing
 * HasDestination leaves the last position in Destination.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class CommanderDestination : ICommanderDestination
    {
        bool _hasDestination = false;

        public bool HasDestination
        {
            get => _hasDestination;
            set => _hasDestination = value;
        }

        private Vector2Int _currentDestination =Vector2Int.zero;
        public Vector2Int Destination => _currentDestination;

        public void Set(Vector2Int position)
        {
            _currentDestination = position;
            _hasDestination = true;
        }
    }
}
