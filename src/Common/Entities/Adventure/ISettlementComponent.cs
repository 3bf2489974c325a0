/*
 * Settlement component with a size type, where Small is 4, Large is 8 and neither is 0.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ISettlementComponent : IMapEntityComponent
    {
        SettlementType Type { get; }
    }

    public enum SettlementType
    {
        Small = 4,
        Large = 8
    }
}
