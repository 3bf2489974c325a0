/*
 * Game action category lookup: all definitions as a list, or one definition by enum value or raw
 * ushort.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.GameActions
{
    public interface IGameActionCategoryManifest
    {
        List<IGameActionCategoryDefinition> GetAll { get; }
        IGameActionCategoryDefinition GetDefinition(GameActionCategoryType category);
        IGameActionCategoryDefinition GetDefinition(ushort category);
    }
}
