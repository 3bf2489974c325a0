/*
 * Case-insensitive search over BacteriaTypes by name prefix. The array of enum values is fetched
 * on the first call and kept in a static field for all later calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Bacterias
{
    public static class BacteriaTypesUtility
    {
        private static BacteriaTypes[] _allBacteriaTypes;
        public static IEnumerable<BacteriaTypes> GetEnumContaining(string partOfEnum)
        {
            if (_allBacteriaTypes == null)
            {
                _allBacteriaTypes = (BacteriaTypes[])System.Enum.GetValues(typeof(BacteriaTypes));
            }
            return _allBacteriaTypes.Where(x => System.Enum.GetName(typeof(BacteriaTypes), x).StartsWith(partOfEnum, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
