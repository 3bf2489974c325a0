/*
 * Serializable blackboard entry pairing two commander ids, one stored as the mule and one as its
 * target, both fixed at construction.
 */
using System;
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class MuleBlackboardObject : IBlackboardObject
    {
        [SerializeField] private int _muleCommanderId;
        [SerializeField] private int _targetCommanderId;

        public int MuleCommanderId => _muleCommanderId;
        public int TargetCommanderId => _targetCommanderId;

        public MuleBlackboardObject(int muleCommanderId, int targetCommanderId)
        {
            _muleCommanderId = muleCommanderId;
            _targetCommanderId = targetCommanderId;
        }
    }
}
