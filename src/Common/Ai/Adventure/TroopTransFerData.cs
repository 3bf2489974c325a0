/*
 * Holds one planned move of Amount units from FromTroop into DestinationTroop, with all three
 * values fixed at construction.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class TroopTransferData {
    public ITroopState DestinationTroop { get; }
    public ITroopState FromTroop { get; }
    public int Amount { get; }

    public TroopTransferData(ITroopState destinationTroop, ITroopState fromTroop, int amount) {
      DestinationTroop = destinationTroop;
      FromTroop = fromTroop;
      Amount = amount;
    }
  }
}
