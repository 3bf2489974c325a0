/*
 * One AI build plan step: entry type, building type, research, and an importance flag.
 */
using System;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public struct AiBuildPlanEntry
    {
        public AiPlanEntryType type;
        public ConvertTownBuildingType buildingType;
        public ResearchTypes research;
        public bool important;
    }
}
