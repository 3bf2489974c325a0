/*
 * Wraps a battle state to find bacteria owners by state id and type, and to map an owner to a team
 * id by testing which kind of state it is. The battle state is fixed at construction and must be
 * non-null.
 */
using SongsOfConquest.Common.Gamestate;
using System;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class CommonBattleBacteriaFacade : ICommonBattleBacteriaFacade
    {
        #region Fields

        private IBattleState _battleState;

        #endregion

        #region Construction

        public CommonBattleBacteriaFacade(IBattleState battleState)
        {
            if (battleState == null)
                throw new ArgumentNullException("battleState");
            _battleState = battleState;
        }

        #endregion

        #region ICommonBattleBacteriaFacade implementation

        /// <summary>
        /// Delegates straight to the battle state without checking the result.
        /// </summary>
        public IBacteriaOwner GetOwner(int stateId, Type type)
        {
            return _battleState.GetBacteriaOwner(stateId, type);
        }

        /// <summary>
        /// Tests troop, commander, team and research states in that order, and the first match
        /// wins. Any other owner, including null, yields -1.
        /// </summary>
        public int GetTeamIdForOwner(IBacteriaOwner owner)
        {
            int teamId = -1;
            if(owner is IBattleTroopState bs)
            {
                teamId = bs.TeamId;
            } else if (owner is ICommanderState cs)
            {
                teamId = cs.TeamId;
            } else if (owner is ITeamState ts)
            {
                teamId = ts.Id;
            } else if (owner is IResearchState rs)
            {
                teamId = rs.OwnerId;
            }

            return teamId;
        
        }

        #endregion
    }
}
