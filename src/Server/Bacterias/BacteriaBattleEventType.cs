/*
 * Lists the battle events passed to bacterias and nodes through OnBacteriaBattleEvent.
 */
namespace SongsOfConquest.Server.Bacterias
{
    public enum BacteriaBattleEventType
    {
        BattleStart,
        BattleEnd,
        BattleTurnStarted,
        BattleTurnEnded,
        BattleTurnWaitStarted,
        BattleTurnWaited,
        BattleRound,
        BattleTroopDidAttack,
        BattleTroopWasAttacked,
        BattleTroopWasKilled,
        BattleTroopMoved,
        BattleTroopTeleported,
        BattleTroopPushed,
        BattleTroopDidAttackMapEntity,
        BattleTroopWasDamaged,
        BattleTroopUsedAbility,
        BattleTroopBurrowedUp,
        BattleSpellCast,
        BattleTroopBullRushed,
        BattleMapEntityDamaged,
        /// <summary>
        /// The last four members are aliases. BattleTroopEndedBecauseOfWait equals BattleTurnWaited
        /// (5), BattleTroopEndedTurn equals BattleTurnEnded (3),
        /// BattleTroopStartedTurnBecauseOfWait equals BattleTurnWaitStarted (4), and
        /// BattleTroopStartedTurn equals BattleTurnStarted (2). A switch may therefore carry only
        /// one name from each pair.
        /// </summary>
        BattleTroopEndedBecauseOfWait = BattleTurnWaited,
        BattleTroopEndedTurn = BattleTurnEnded,
        BattleTroopStartedTurnBecauseOfWait = BattleTurnWaitStarted,
        BattleTroopStartedTurn = BattleTurnStarted,
    }
}
