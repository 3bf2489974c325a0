/*
 * Serializable record of how an adventure game ended: the win condition met, the winning
 * partnership's id and optional extra text, which is empty unless given.
 */
using System;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Adventure {
    [Serializable]
    public class AdventureGameResult {
        public AdventureWinCondition WinCondition;
        public int WinningPartnershipId;
        public string CustomText;
        
        public AdventureGameResult(AdventureWinCondition winCondition, int winningPartnershipId, string customText = "") {
            WinCondition = winCondition;
            WinningPartnershipId = winningPartnershipId;
            CustomText = customText;
        }
    }
}
