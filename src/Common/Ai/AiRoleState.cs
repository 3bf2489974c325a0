/*
 * Holds the AI role selected for a team in a serialized field exposed through a property.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiRoleState : IAiRoleState
    {
        [SerializeField] public AiRole _selectedRole;

        public AiRole SelectedRole
        {
            get => _selectedRole;
            set => _selectedRole = value;
        }
    }
}
