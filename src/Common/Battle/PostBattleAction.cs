/*
 * Serializable record of one post-battle action type with the map entity and interactor ids it
 * applies to.
 */
using System;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public class PostBattleAction
    {
        public PostBattleActionType ActionType;
        public int MapEntityId;
        public int InteractorId;
    }
}
