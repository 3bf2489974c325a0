/*
 * Stats for one kind of attack: offense, range as MinMax, deadly range and resistance are
 * modifiable, while Lobbing is a plain read-only flag.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ITroopAttackStats : IPurgeModifiableStats
    {
        IModifiableStats<int> Offense {
            get;
        }

        IModifiableStats<MinMax> Range {
            get;
        }

        IModifiableStats<int> DeadlyRange {
            get;
        }

        bool Lobbing {
            get;
        }

        IModifiableStats<int> ResistancePercent {
            get;
        }

        void CopyFrom(ITroopAttackStats other);
    }
}
