/*
 * Plain data holder pairing a team id with a Vector2Int point.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Events
{
    public class OnPartnershipPingPayload
    {
        public int teamId;
        public Vector2Int point;
    }
}
