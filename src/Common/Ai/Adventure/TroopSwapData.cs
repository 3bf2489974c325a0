using SongsOfConquest.Common.Entities;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure {
  public class TroopSwapData {
    public IEnumerable<ITroopState> TroopToSwapIn { get; } // This is the troop to swap into the region and move into the army
    public IEnumerable<ITroopState> TroopToSwapOut { get; } // This is the troop currently in the army and will move out of the army into the region
    public IEnumerable<ITroopState> TroopsToDismiss { get; } // This is the troops currently in the region that should be dismissed

    /// <summary>
    /// The three sequences are stored as given; lazy enumerables are evaluated each time they are
    /// read.
    /// </summary>
    public TroopSwapData(IEnumerable<ITroopState> troopToSwapIn, IEnumerable<ITroopState> troopToSwapOut, IEnumerable<ITroopState> troopsToDismiss) {
      TroopToSwapIn = troopToSwapIn;
      TroopToSwapOut = troopToSwapOut;
      TroopsToDismiss = troopsToDismiss;
    }
  }


}
