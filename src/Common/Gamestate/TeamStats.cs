/*
 * Serializable set of team-wide numeric values, each exposed as a modifiable stat wrapper. Getter
 * and setter lambdas bind every wrapper to a private serialized field. Because the binding happens
 * in the constructor, the stored fields hold base values that survive serialization, while
 * anything kept inside the wrappers does not. CopyFrom transfers base values from another
 * instance, and PurgeModifiableStats clears wrapper modifiers; it is reached from
 * TeamState.PurgeBacteriaModifiers.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class TeamStats : ITeamStats, IPurgeModifiableStats
    {
        /// <summary>
        /// All backing fields are hidden from the inspector and are edited only through the wrapper
        /// properties below.
        /// </summary>
        [SerializeField][HideInInspector] private int _smallDwellingIncrease;
        [SerializeField][HideInInspector] private int _mediumDwellingIncrease;
        [SerializeField][HideInInspector] private int _largeDwellingIncrease;
        [SerializeField][HideInInspector] private int _allDwellingIncrease;
        [SerializeField][HideInInspector] private int _commanderPopulationCap;
        /// <summary>
        /// Default maximum for the commander population cap; the cap wrapper's max setter writes
        /// it.
        /// </summary>
        [SerializeField][HideInInspector] private int _commanderPopulationCapMax = 9;
        /// <summary>
        /// Defaults to one construction per base.
        /// </summary>
        [SerializeField][HideInInspector] private int _buildingConstructionsPerBase = 1;
        
        public TeamStats()
        {
            SmallDwellingIncrease = new ModifiableStatsInt(() => _smallDwellingIncrease, x => _smallDwellingIncrease = x);
            MediumDwellingIncrease = new ModifiableStatsInt(() => _mediumDwellingIncrease, x => _mediumDwellingIncrease = x);
            LargeDwellingIncrease = new ModifiableStatsInt(() => _largeDwellingIncrease, x => _largeDwellingIncrease = x);
            AllDwellingIncrease = new ModifiableStatsInt(() => _allDwellingIncrease, x => _allDwellingIncrease = x);
            // The fifth and sixth arguments read and write _commanderPopulationCapMax. The reader
            // substitutes 9 when the stored value is not positive, so data holding 0 still yields
            // 9.
            CommanderPopulationCap = new ModifiableStatsInt(() => _commanderPopulationCap, x => _commanderPopulationCap = x, null, null, () => _commanderPopulationCapMax > 0 ? _commanderPopulationCapMax : 9, x => _commanderPopulationCapMax = x);
            BuildingConstructionsPerBase = new ModifiableStatsInt(() => _buildingConstructionsPerBase, x => _buildingConstructionsPerBase = x);
        }
        
        public IModifiableStats<int> SmallDwellingIncrease { get;}
        public IModifiableStats<int> MediumDwellingIncrease { get;}
        public IModifiableStats<int> LargeDwellingIncrease { get;}
        public IModifiableStats<int> AllDwellingIncrease { get;}
        public IMinMaxModifiableStats<int> CommanderPopulationCap { get;}
        public IModifiableStats<int> BuildingConstructionsPerBase { get;}

        /// <summary>
        /// Copies each of the six stats' OriginalValue into its backing field.
        /// _commanderPopulationCapMax is not copied and keeps this instance's value.
        /// </summary>
        public void CopyFrom(ITeamStats other)
        {
            _smallDwellingIncrease = other.SmallDwellingIncrease.OriginalValue;
            _mediumDwellingIncrease = other.MediumDwellingIncrease.OriginalValue;
            _largeDwellingIncrease = other.LargeDwellingIncrease.OriginalValue;
            _allDwellingIncrease = other.AllDwellingIncrease.OriginalValue;
            _commanderPopulationCap = other.CommanderPopulationCap.OriginalValue;
            _buildingConstructionsPerBase = other.BuildingConstructionsPerBase.OriginalValue;
        }

        /// <summary>
        /// Purges each of the six wrappers, including the population cap.
        /// </summary>
        public void PurgeModifiableStats()
        {
            SmallDwellingIncrease.PurgeModifiableStats();
            MediumDwellingIncrease.PurgeModifiableStats();
            LargeDwellingIncrease.PurgeModifiableStats();
            AllDwellingIncrease.PurgeModifiableStats();
            CommanderPopulationCap.PurgeModifiableStats();
            BuildingConstructionsPerBase.PurgeModifiableStats();
        }
    }
}
