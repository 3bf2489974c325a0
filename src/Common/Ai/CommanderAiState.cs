/*
 * Keeps a commander's serializable AI data: a role state, a mood state, a list of grid positions
 * and a random target commander id. Each is backed by a Unity-serialized private field and exposed
 * through the interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class CommanderAiState : ICommanderAiState
    {
        public IAiRoleState Role => _roleState;
        public List<Vector2Int> MoveToPointReachedPositions => _moveToPointReachedPositions;
        public int SeekAndDestroyRandomCommanderId { get => _seekAndDestroyRandomCommanderId; set => _seekAndDestroyRandomCommanderId = value;  }

        [SerializeField]
        AiRoleState _roleState = new AiRoleState();

        [SerializeField]
        List<Vector2Int> _moveToPointReachedPositions = new List<Vector2Int>();

        /// <summary>
        /// Starts at -1 until a value is set through the property.
        /// </summary>
        [SerializeField]
        private int _seekAndDestroyRandomCommanderId = -1;

        public IAiMoodState Mood => _mood;

        [SerializeField]
        private AiMoodState _mood = new AiMoodState();
    }
}
