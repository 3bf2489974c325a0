/*
 * Plain data holder: attacker and defender team ids, winner and loser commander ids, quick-battle
 * flag.
 */
namespace SongsOfConquest.Common.Events.Battle
{
    public class OnBattleFinalizedPayload
    {
        public int AttackerTeamId;
        public int DefenderTeamId;
        public int WinningCommanderId;
        public int LosingCommanderId;
        public bool QuickBattle;
    }
}
