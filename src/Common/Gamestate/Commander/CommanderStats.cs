/*
 * Stores a commander's base statistics in serialized fields and exposes each one through a
 * modifiable-stat wrapper whose closures read and write that field. The constructor wires up every
 * wrapper, giving some of them lower or upper bounds. PurgeModifiableStats clears the modifiers on
 * every wrapper as well as on the essences and custom stats. CopyFrom takes base values, essences,
 * statuses and custom entries from another instance, and GetCopy in the stats extensions relies on
 * it.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate.Commander
{
    /// <summary>
    /// Experience is a plain int, while every other numeric stat is held in a private field and
    /// reached only through its IModifiableStats wrapper.
    /// </summary>
    [System.Serializable]
    public class CommanderStats : ICommanderStats, IPurgeModifiableStats
    {
        [SerializeField] int _experience;

        [SerializeField] int _defense = 0;
        [SerializeField] int _offense = 0;
        /// <summary>
        /// Defaults for a new commander are 5 movement and a view radius of 9. The other numeric
        /// stats start at 0.
        /// </summary>
        [SerializeField] float _movement = 5f;
        [SerializeField] float _viewRadius = 9f;

        [SerializeField] int _xpMultiplier = 0;
        [SerializeField] int _essenceLeech = 0;

        [SerializeField] float _diplomacyBonus;
        [SerializeField] int _tutorPercent = 0;

        /// <summary>
        /// Hidden in the inspector but still serialized. It is the backing field for the Command
        /// stat.
        /// </summary>
        [SerializeField, HideInInspector] int _command;
        [SerializeField] int _spellDamagePowerPercent;
        [SerializeField] int _pillageBonusPercent;
        [SerializeField] int _woodcutterRadius;
        [SerializeField] int _townPortalLevel;
        [SerializeField] EssenceStats _essenceStats = new EssenceStats(false);
        [SerializeField] List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();

        public int Experience
        {
            get => _experience;
            set => _experience = value;
        }

        /// <summary>
        /// These properties are get-only and assigned in the constructor. Each wrapper receives
        /// closures over this instance's fields, so its base value is read from and written to the
        /// serialized field through those closures.
        /// </summary>
        public IModifiableStats<int> Defense { get; }
        public IModifiableStats<int> Offense { get; }
        public IModifiableStats<float> Movement { get; }
        public IModifiableStats<float> ViewRadius { get; }
        public IModifiableStats<int> Command { get; }
        public IModifiableStats<int> SpellDamagePowerPercent { get; }
        public IModifiableStats<int> PillageBonusPercent { get; }
        public IModifiableStats<int> XpMultiplier { get; }
        public IModifiableStats<int> EssenceLeech { get; }
        public IModifiableStats<float> DiplomacyBonus { get; }
        public IModifiableStats<int> TutorPercent { get; }
        public IModifiableStats<int> WoodcutterRadius { get; }
        public IModifiableStats<int> TownPortalLevel { get; }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _statuses;
            set => _statuses = (List<BacteriaOwnerStatus>)value;
        }

        /// <summary>
        /// Backing array for Custom. It starts empty and is replaced through the setter closure
        /// handed to CustomModifiableStats.
        /// </summary>
        [SerializeField] private CustomModifiableStats.SerializableCustomStatsEntry[] _customValues = new CustomModifiableStats.SerializableCustomStatsEntry[0];
        public IEssenceStats Essences
        {
            get => _essenceStats;
            set => _essenceStats = (EssenceStats)value;
        }

        public CustomModifiableStats Custom { get; }


        /// <summary>
        /// Every wrapper must be created here because the properties have no setters. A new stat
        /// needs its own field, a wrapper here, and matching entries in PurgeModifiableStats and
        /// CopyFrom.
        /// </summary>
        public CommanderStats()
        {
            Defense = new ModifiableStatsInt(
                getOriginalValue: () => _defense, setOriginalValue: (int x) => { _defense = x; },
                getMinValue: () => 0); // Defense should be 0 to avoid negative damage

            Offense = new ModifiableStatsInt(
                getOriginalValue: () => _offense, setOriginalValue: (int x) => { _offense = x; },
                getMinValue: () => 0); // Offense should be 0 to avoid negative damage

            Movement = new ModifiableStatsFloat(
                getOriginalValue: () => _movement, setOriginalValue: (float x) => { _movement = x; });

            ViewRadius = new ModifiableStatsFloat(
                getOriginalValue: () => _viewRadius, setOriginalValue: (float x) => { _viewRadius = x; });

            XpMultiplier = new ModifiableStatsInt(
                getOriginalValue: () => _xpMultiplier, setOriginalValue: (int x) => { _xpMultiplier = x; });

            EssenceLeech = new ModifiableStatsInt(
                getOriginalValue: () => _essenceLeech, setOriginalValue: (int x) => { _essenceLeech = x; });
            
            DiplomacyBonus = new ModifiableStatsFloat(
                getOriginalValue: () => _diplomacyBonus, setOriginalValue: (float x) => { _diplomacyBonus = x; });

            TutorPercent = new ModifiableStatsInt(
                getOriginalValue: () => _tutorPercent, setOriginalValue: (int x) => { _tutorPercent = x; });
            // Command is the only stat that is also given an upper bound, with limits of 0 and 9.
            Command = new ModifiableStatsInt(
                getOriginalValue: () => _command, setOriginalValue: (int x) => { _command = x; },
                getMinValue: () => 0, getMaxValue: () => 9);
            // SpellDamagePowerPercent, PillageBonusPercent, WoodcutterRadius and TownPortalLevel
            // each get a lower bound of 0 and no upper bound.
            SpellDamagePowerPercent = new ModifiableStatsInt(
                getOriginalValue: () => _spellDamagePowerPercent, setOriginalValue: (int x) => { _spellDamagePowerPercent = x; },
                getMinValue: () => 0);
            PillageBonusPercent = new ModifiableStatsInt(
                getOriginalValue: () => _pillageBonusPercent, setOriginalValue: (int x) => { _pillageBonusPercent = x; },
                getMinValue: () => 0);
            WoodcutterRadius = new ModifiableStatsInt(
                getOriginalValue: () => _woodcutterRadius, setOriginalValue: (int x) => { _woodcutterRadius = x; },
                getMinValue: () => 0);
            
            TownPortalLevel = new ModifiableStatsInt(
                getOriginalValue: () => _townPortalLevel, setOriginalValue: (int x) => { _townPortalLevel = x; },
                getMinValue: () => 0);
            
            Custom = new CustomModifiableStats(
                () => _customValues, x => _customValues = x);
        }

        /// <summary>
        /// Covers all thirteen wrappers plus the essences and the custom stats. Experience has no
        /// wrapper and is left untouched.
        /// </summary>
        public void PurgeModifiableStats()
        {
            Defense.PurgeModifiableStats();
            Offense.PurgeModifiableStats();
            Movement.PurgeModifiableStats();
            ViewRadius.PurgeModifiableStats();
            Command.PurgeModifiableStats();
            SpellDamagePowerPercent.PurgeModifiableStats();
            PillageBonusPercent.PurgeModifiableStats();
            Essences.PurgeModifiableStats();
            XpMultiplier.PurgeModifiableStats();
            EssenceLeech.PurgeModifiableStats();
            WoodcutterRadius.PurgeModifiableStats();
            TownPortalLevel.PurgeModifiableStats();
            DiplomacyBonus.PurgeModifiableStats();
            TutorPercent.PurgeModifiableStats();
            Custom.PurgeModifiableStats();
        }

        /// <summary>
        /// Reads OriginalValue rather than the modified value, so modifiers on the other instance
        /// are not carried over. For example, if its offense has a base of 4 and a modified value
        /// of 6, the copy gets 4.
        /// </summary>
        public void CopyFrom(ICommanderStats other)
        {
            _experience = other.Experience;

            _defense = other.Defense.OriginalValue;
            _offense = other.Offense.OriginalValue;
            _movement = other.Movement.OriginalValue;
            _viewRadius = other.ViewRadius.OriginalValue;
            _command = other.Command.OriginalValue;
            _woodcutterRadius = other.WoodcutterRadius.OriginalValue;
            _townPortalLevel = other.TownPortalLevel.OriginalValue;
            _spellDamagePowerPercent = other.SpellDamagePowerPercent.OriginalValue;
            _pillageBonusPercent = other.PillageBonusPercent.OriginalValue;
            _xpMultiplier = other.XpMultiplier.OriginalValue;
            _essenceLeech = other.EssenceLeech.OriginalValue;
            _diplomacyBonus = other.DiplomacyBonus.OriginalValue;
            _tutorPercent = other.TutorPercent.OriginalValue;
            _essenceStats.CopyFrom(other.Essences);
            // Cleared before adding so the list matches other.Statuses instead of growing across
            // repeated copies.
            _statuses.Clear();
            _statuses.AddRange(other.Statuses);

            Custom.CopyFrom(other.Custom);
        }
    }
}
