/*
 * One landscaper data entry made of a validity flag, a byte value, a cartography update mode and
 * extra byte data.
 */
using Fennelia.Cartography;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ILandscaperComponentOverridableDataEntry
    {
        bool isValid { get; }
        byte value { get; }
        CartographyValueUpdateMode mode { get; }
        byte[] data { get; }
    }
}
