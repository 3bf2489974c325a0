/*
 * Blueprint for income-producing entities. It resolves the per-level income tables, either from a
 * shared definition asset or from its own list, and bakes them into static data. The per-entity
 * data starts with a neutral multiplier.
 */
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using Fennelia.Networking.Commands;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using System;
using SongsOfConquest.Common.Entities;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IncomeGeneratorComponent : AbstractMapEntityComponentBlueprint
    {
        #region INSPECTOR VARIABLES  

        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("_IncomeDefinition")]
        [UnityEngine.SerializeField]
        private IncomeGeneratorDefinition _incomeDefinition;
        [UnityEngine.SerializeField]
        private System.Collections.Generic.List<IncomeGeneratorLevelDefinition> _incomePerLevel = new System.Collections.Generic.List<IncomeGeneratorLevelDefinition>();

        #endregion INSPECTOR VARIABLES

        #region PROPERTIES  

        /// <summary>
        /// An assigned definition asset takes precedence, and the local list is then ignored.
        /// </summary>
        public System.Collections.Generic.List<IncomeGeneratorLevelDefinition> IncomePerLevel
        {
            get
            {
                if (_incomeDefinition != null)
                    return _incomeDefinition.IncomePerLevel;

                return _incomePerLevel;
            }
        }
        public IncomeGeneratorDefinition IncomeDefinition
        {
            get => _incomeDefinition;
            set => _incomeDefinition = value;
        }
        #endregion PROPERTIES

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // Multiplier defaults to 1.0, so incomes stay unscaled until a designer changes it.
            return new IncomeGeneratorComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            var staticData = new IncomeGeneratorComponentStaticData();
            // ToArray snapshots the list when static data is created, so later additions or
            // removals do not reach existing static data.
            staticData.IncomePerLevel = IncomePerLevel.ToArray();
            return staticData;
        }

        public override Type ServerComponentType => typeof(ServerIncomeGeneratorComponent);

        public override Type ClientComponentType => typeof(ClientIncomeGeneratorComponent);

        public override int Priority => 00;
    }
}
