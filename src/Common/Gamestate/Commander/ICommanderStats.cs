/*
 * Holds one commander's stat block: experience, modifiable int or float stats, statuses, essences
 * and custom stats. CopyFrom fills it from another instance.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Gamestate.Commander {
    public interface ICommanderStats {
        /// <summary>
        /// Experience, Statuses and Essences can be replaced outright, but the modifiable stats are
        /// get-only, so callers change them through the returned objects.
        /// </summary>
        int Experience { get; set; }
        IModifiableStats<int> Defense { get; }
        IModifiableStats<int> Offense { get; }
        IModifiableStats<float> Movement { get; }
        IModifiableStats<float> ViewRadius { get; }
        IModifiableStats<int> Command { get; }
        IModifiableStats<int> WoodcutterRadius { get; }
        IModifiableStats<int> TownPortalLevel { get; }
        IModifiableStats<int> SpellDamagePowerPercent { get; }
        IModifiableStats<int> PillageBonusPercent { get; }
        IModifiableStats<int> XpMultiplier { get; }
        IModifiableStats<int> EssenceLeech { get; }
        IModifiableStats<float> DiplomacyBonus { get; }
        IModifiableStats<int> TutorPercent { get; }
        IList<BacteriaOwnerStatus> Statuses { get; set; }
        IEssenceStats Essences { get; set; }
        CustomModifiableStats Custom { get; }
        void CopyFrom(ICommanderStats other);
    }
}
