/*
 * One registered income: its definition, its unique id and the type of its source.
 */
using System;

namespace SongsOfConquest.Common.Economy
{
    [Serializable]
    public class IncomeRegistryEntry
    {
        public IncomeDefinition Income;
        public int UniqueId;
        public IncomeSourceType IncomeSourceType;
    }
}
