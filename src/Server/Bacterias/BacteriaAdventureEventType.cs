/*
 * Lists the adventure events delivered to bacterias and their nodes, plus two small payload
 * structs that each carry one id.
 */
namespace SongsOfConquest.Server.Bacterias
{
    public enum BacteriaAdventureEventType
    {
        AdventureNewChapter,
        AdventureNewRound,
        AdventureNewTurn,
        AdventureBattleFinalized,
        AdventureTroopAdded,
        AdventureTroopMovedToAnotherParent,
        AdventureArtifactChangeOwner,
        /// <summary>
        /// Alias sharing the value 5 with AdventureTroopMovedToAnotherParent, so the two names
        /// compare equal and cannot both be case labels in one switch.
        /// </summary>
        AdventureTroopMoved = AdventureTroopMovedToAnotherParent,
    }

    public struct AdventureTroopMovedPayload
    {
        public int TroopId;
    }

    public struct AdventureArtifactChangeOwnerPayload
    {
        public int ArtifactId;
    }
}
