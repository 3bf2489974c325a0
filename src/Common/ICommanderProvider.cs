/*
 * A unique-id provider that also exposes its commander states as a List.
 */
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Common
{
    public interface ICommanderProvider : IUniqueIdProvider
    {
        List<ICommanderState> Commanders { get; }
    }
}
