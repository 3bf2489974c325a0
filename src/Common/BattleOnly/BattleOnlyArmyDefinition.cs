/*
 * Describes a battle-only army as a commander reference, a list of troop references and a display
 * name saved by the serializer, plus runtime-only flags and a file metadata object marked
 * NonSerialized so they are not written with it.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate.Troop;

namespace SongsOfConquest.Common.BattleOnly
{
    [Serializable]
    public class BattleOnlyArmyDefinition
    {
        public CommanderReference Commander = new CommanderReference("Cecilia");
        public List<TroopReference> Troops = new List<TroopReference>();
        public string ArmyName = "";

        /// <summary>
        /// NonSerialized fields are not restored on load and take their field defaults, so isValid
        /// starts as true and MyMetadata as null.
        /// </summary>
        [NonSerialized] public bool DeveloperArmy;
        [NonSerialized] public Metadata MyMetadata;
        [NonSerialized] public bool isValid = true;

        [Serializable]
        public class Metadata
        {
            public const int LatestVersion = 1;
            public int FileVersion;
            public string CreatorName;
            /// <summary>
            /// Stored as raw DateTime ticks; CreationDate converts them with new DateTime, so a
            /// value of 0 reads as DateTime.MinValue.
            /// </summary>
            public long CreationTicks;
            public string LastEditorName;
            public long LastChangedTicks;
            public DateTime CreationDate
            {
                get
                {
                    return new DateTime(CreationTicks);
                }
            }
            public DateTime LastChangedDate
            {
                get
                {
                    return new DateTime(LastChangedTicks);
                }
            }
        }
    }
}
