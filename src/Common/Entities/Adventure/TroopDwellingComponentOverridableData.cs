/*
 * Runtime data of a troop dwelling: its troop settings, state flags such as initialization,
 * pillage and neutrality, and cost and size multipliers. A neutral dwelling overwrites these
 * fields during its own initialization.
 */
using Fennelia.Utilities;
using System;
using static SongsOfConquest.Common.Entities.Adventure.TroopDwellingComponent;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TroopDwellingComponentOverridableData : IMapEntityComponentOverridableData
    {
        public TroopDwellingTroopSetting[] Troops;

        public bool HasBeenInitialized = false;
        public bool HasResearchOverride = false;
        public bool IsPillaged = false;
        public bool IsNeutral = false;

        public MapEntityMultiplier CostMultiplier = new(0.0f, 1.0f, 1.0f);
        public MapEntityMultiplier SizeStartingMultiplier = new(0.0f, 1.0f, 1.0f);
        public MapEntityMultiplier SizeIncreaseMultiplier = new(0.0f, 1.0f, 1.0f);
        public MapEntityMultiplier SizeMaxMultiplier = new(0.0f, 1.0f, 1.0f);
    }
}
