/*
 * Blueprint for a troop dwelling. It builds per-entity overridable data with one troop setting for
 * each troop income entry at each level of its income generator definition. Each setting records
 * the level, the troop reference, whether the troop needs research, and the initial instant income
 * as its starting amount. Without a definition, the dwelling starts with an empty troop list.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TroopDwellingComponent : BaseRecruitmentPoolComponent
    {
        [SerializeField] private IncomeGeneratorDefinition _incomeGeneratorDefinition;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // With no definition there is nothing to derive, so Troops is an empty array rather
            // than null.
            if (_incomeGeneratorDefinition == null)
            {
                return new TroopDwellingComponentOverridableData()
                {
                    Troops = Array.Empty<TroopDwellingTroopSetting>(),
                    HasBeenInitialized = false
                };
            }

            // Flattens every level's troop incomes into one array. For example, two levels with
            // two troops each give four settings, each tagged with its level.
            TroopDwellingTroopSetting[] troopSettings = _incomeGeneratorDefinition.IncomePerLevel.SelectMany(levelDefinition => 
                levelDefinition.Definition.Troops.Select(troopIncome => new TroopDwellingTroopSetting()
                    {
                        Level = levelDefinition.Level,
                        Reference = troopIncome.Reference,
                        RequiresResearch = troopIncome.RequiredResearch.Count > 0,
                        CurrentAmount = troopIncome.InitialInstantIncome
                    }
                )
            ).ToArray();

            return new TroopDwellingComponentOverridableData()
            {
                Troops = troopSettings,
                HasBeenInitialized = false
            };
        }

        /// <summary>
        /// Per-troop runtime state of a dwelling. The hidden fields are changed while the game
        /// runs, and Clone lets callers copy a setting without sharing that state.
        /// </summary>
        [Serializable]
        public class TroopDwellingTroopSetting : ICloneable
        {
            public int Level;
            public TroopReference Reference;
            public bool RequiresResearch;

            [HideInInspector]
            public float CurrentAmount;
            [HideInInspector]
            public float MaxAmount;
            [HideInInspector]
            public bool IsProducing;
            public object Clone()
            {
                return new TroopDwellingTroopSetting
                {
                    Level = this.Level,
                    Reference = this.Reference,
                    RequiresResearch = this.RequiresResearch,

                    CurrentAmount = this.CurrentAmount,
                    MaxAmount = this.MaxAmount,
                    IsProducing = this.IsProducing
                };
            }
        }

        public override Type ServerComponentType => typeof(ServerTroopDwellingComponent);
        public override Type ClientComponentType => typeof(ClientTroopDwellingComponent);
    }
}
