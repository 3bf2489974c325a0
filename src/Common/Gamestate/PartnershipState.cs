/*
 * Serializable record of a partnership: its id, the ids of its member teams and the round in which
 * it claimed enough beacons for victory. That round is stored as a plain int, where -1 means none.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class PartnershipState : IPartnershipState
    {
        public PartnershipState(int id, int[] teamsInPartnership)
        {
            _id = id;
            _teamsInPartnership = teamsInPartnership;
        }

        public int Id => _id;

        public int[] TeamsInPartnership => _teamsInPartnership;

        public int? RoundWhenClaimedEnoughBeaconsForVictory
        {
            // Any stored value of 0 or below reads back as null. Setting the round to 0 is
            // therefore read as no round at all.
            get => _roundWhenClaimedEnoughBeacons <= 0 ? (int?)null : _roundWhenClaimedEnoughBeacons;
            set
            {
                if (value != null)
                {
                    _roundWhenClaimedEnoughBeacons = value.Value;
                }
                else
                {
                    _roundWhenClaimedEnoughBeacons = -1;
                }
            }
        }

        [SerializeField] private int _id;
        [SerializeField] private int[] _teamsInPartnership;
        /// <summary>
        /// The -1 default makes a new partnership report no round until one is set.
        /// </summary>
        [SerializeField] private int _roundWhenClaimedEnoughBeacons = -1;
    }
}
