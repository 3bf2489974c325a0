/*
 * Holds partnerships, looked up by team id or partnership id, and issues ids through
 * IUniqueIdProvider.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IPartnershipProvider : IUniqueIdProvider
    {
        List<IPartnershipState> Partnerships { get; }

        IPartnershipState GetPartnershipByTeamId(int teamId);
		IPartnershipState GetPartnershipByPartnershipId(int partnershipId);
        void AddPartnership(IPartnershipState partnership);
        /// <summary>
        /// Clears the list; AddPartnership then rebuilds it one entry at a time.
        /// </summary>
        void ClearPartnerships();
    }
}
