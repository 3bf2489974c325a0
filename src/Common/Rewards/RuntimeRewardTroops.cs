/*
 * Troop reward payload listing troop references; the list starts empty.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardTroops
    {
        public List<TroopReference> Troops = new List<TroopReference>();
    }
}
