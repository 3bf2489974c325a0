/*
 * Holds the options a lobby sets for one game, including the turn-timer values, and gives them
 * value equality. CopyFrom, Equals and GetHashCode each cover the same nineteen fields, which
 * keeps a copy equal to its source and equal objects hashing alike; a field left out of one of
 * them breaks that agreement.
 */
using System;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Lobby
{
    [Serializable]
    public class MapSettings
    {
        public bool HumansFightForHostiles = true;
        public DefaultMultiplier ResourcesMultiplier = DefaultMultiplier.Normal;
        public DefaultMultiplier DwellingMultiplier = DefaultMultiplier.Normal;
        public bool SimultaneousTurns;
        public int WielderCap;
        public HostileInitialSize HostileInitialSize = HostileInitialSize.Normal;
        public HostileGrowthSpeed HostileGrowthRate = HostileGrowthSpeed.Normal;
        public ForceQuickBattleSetting ForceQuickbattles;
        public bool DisableRandomEvents;
        public InitialExploration InitialExploration;
        /// <summary>
        /// Seeded per instance in the constructor, so two freshly built MapSettings differ whenever
        /// their generated seeds differ, and are then not Equal.
        /// </summary>
        public uint RandomSeed;
        public bool TurnTimesEnabled;

        /// <summary>
        /// Turn-timer defaults; TurnTimeMax evaluates to 480.
        /// </summary>
        public int TurnTimeBase = 60;
        public int TurnTimePerCommander = 30;
        public int TurnTimePerTown = 30;
        public int TurnTimeMax = 240 * 2;
        public int TurnTimeIfPreviouslyTimedOut = 60;
        public int TurnTimeBattleNoStrike = 120;
        public int TurnTimeBattleWithStrike = 10;

        public MapSettings()
        {
            // Each new instance draws its own seed; CopyFrom overwrites it, so a copy shares the
            // source's seed.
            RandomSeed = RandomSeedGenerator.GenerateUint();
        }

        /// <summary>
        /// Copies every field, including the seed, so afterward this object compares equal to
        /// otherSettings and gives the same hash.
        /// </summary>
        public void CopyFrom(MapSettings otherSettings)
        {
            SimultaneousTurns = otherSettings.SimultaneousTurns;
            HumansFightForHostiles = otherSettings.HumansFightForHostiles;
            ResourcesMultiplier = otherSettings.ResourcesMultiplier;
            DwellingMultiplier = otherSettings.DwellingMultiplier;
            WielderCap = otherSettings.WielderCap;
            HostileInitialSize = otherSettings.HostileInitialSize;
            HostileGrowthRate = otherSettings.HostileGrowthRate;
            ForceQuickbattles = otherSettings.ForceQuickbattles;
            DisableRandomEvents = otherSettings.DisableRandomEvents;
            InitialExploration = otherSettings.InitialExploration;
            RandomSeed = otherSettings.RandomSeed;
            TurnTimesEnabled = otherSettings.TurnTimesEnabled;
            TurnTimeBase = otherSettings.TurnTimeBase;
            TurnTimePerCommander = otherSettings.TurnTimePerCommander;
            TurnTimePerTown = otherSettings.TurnTimePerTown;
            TurnTimeMax = otherSettings.TurnTimeMax;
            TurnTimeIfPreviouslyTimedOut = otherSettings.TurnTimeIfPreviouslyTimedOut;
            TurnTimeBattleNoStrike = otherSettings.TurnTimeBattleNoStrike;
            TurnTimeBattleWithStrike = otherSettings.TurnTimeBattleWithStrike;
        }

        /// <summary>
        /// Field-by-field value comparison, reached from the public Equals only after the null,
        /// reference and exact-type checks pass.
        /// </summary>
        protected bool Equals(MapSettings other)
        {
            return SimultaneousTurns == other.SimultaneousTurns &&
                   HumansFightForHostiles == other.HumansFightForHostiles &&
                   ResourcesMultiplier == other.ResourcesMultiplier &&
                   DwellingMultiplier == other.DwellingMultiplier && WielderCap == other.WielderCap &&
                   HostileInitialSize == other.HostileInitialSize && HostileGrowthRate == other.HostileGrowthRate &&
                   ForceQuickbattles == other.ForceQuickbattles && DisableRandomEvents == other.DisableRandomEvents &&
                   InitialExploration == other.InitialExploration && RandomSeed == other.RandomSeed &&
                   TurnTimesEnabled == other.TurnTimesEnabled && TurnTimeBase == other.TurnTimeBase &&
                   TurnTimePerCommander == other.TurnTimePerCommander && TurnTimePerTown == other.TurnTimePerTown &&
                   TurnTimeMax == other.TurnTimeMax &&
                   TurnTimeIfPreviouslyTimedOut == other.TurnTimeIfPreviouslyTimedOut &&
                   TurnTimeBattleNoStrike == other.TurnTimeBattleNoStrike &&
                   TurnTimeBattleWithStrike == other.TurnTimeBattleWithStrike;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived settings object never equals a
            // plain MapSettings with the same values.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MapSettings)obj);
        }

        public override int GetHashCode()
        {
            // Feeds the same fields that Equals compares into HashCode, so equal settings hash
            // equal; the enum fields are added as ints, while InitialExploration is added as it
            // is.
            var hash = new HashCode();
            hash.Add(SimultaneousTurns);
            hash.Add(HumansFightForHostiles);
            hash.Add((int)ResourcesMultiplier);
            hash.Add((int)DwellingMultiplier);
            hash.Add(WielderCap);
            hash.Add((int)HostileInitialSize);
            hash.Add((int)HostileGrowthRate);
            hash.Add((int)ForceQuickbattles);
            hash.Add(DisableRandomEvents);
            hash.Add(InitialExploration);
            hash.Add(RandomSeed);
            hash.Add(TurnTimesEnabled);
            hash.Add(TurnTimeBase);
            hash.Add(TurnTimePerCommander);
            hash.Add(TurnTimePerTown);
            hash.Add(TurnTimeMax);
            hash.Add(TurnTimeIfPreviouslyTimedOut);
            hash.Add(TurnTimeBattleNoStrike);
            hash.Add(TurnTimeBattleWithStrike);
            return hash.ToHashCode();
        }
    }
}
