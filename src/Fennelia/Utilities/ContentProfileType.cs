using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// The content profiles a piece of content belongs to, one bit each.
    /// </summary>
    [Flags]
    public enum ContentProfileType
    {
        None = 0,
        Off = None,
        Undefined = None,
        // Marks "no profile matched"; it belongs to no profile.
        Count = None,

        Vanilla = 1 << 0,
        Basic = 1 << 1,
        Advanced = 1 << 2,
        Member = 1 << 3,
        VIP = 1 << 4,
        Met_CloseBeta = 1 << 5,
        RealmWars = 1 << 6,
        StartingMap = 1 << 7,
        EmbarkMap = 1 << 8,
        QuestEditor = 1 << 9,
        SongsLevelEditor = 1 << 10,
        Adventure = 1 << 11,
        World = 1 << 12,
        PassiveRule = 1 << 13,
        Consistent = 1 << 14,

        Either = (1 << 15) - 1,
        ForAll = Either,
        Any = Either,
        All = Either,
        Everything = Either,
    }
}
