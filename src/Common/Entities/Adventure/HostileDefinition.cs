/*
 * Serializable settings for a hostile commander and its troops, with defaults. LevelEditorHideIf
 * ties TroopFaction's editor display to RandomTroopFaction.
 */
using Newtonsoft.Json;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class HostileDefinition
    {
        public CommanderReference Commander;
        public int[] AllowedTiers;
        public bool RandomTroopFaction = true;

        [LevelEditorHideIf(nameof(RandomTroopFaction))]
        public int TroopFaction = 1;
        public int MaxCost = 5000;
        public int NumberOfTroops = 3;
    }
}
