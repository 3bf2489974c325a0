/*
 * Data and calculations behind an entity's income. The overridable data holds a per-entity
 * multiplier and the static data holds per-level tables. GetDefinitionForLevel combines both with
 * game-config multipliers, required research and the team's dwelling stats to produce the income a
 * team registers.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.LevelEditor;
using Fennelia.GameConfig;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class IncomeGeneratorComponentOverridableData :
        IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/IncomeGenerator/Multiplier")]
        public float Multiplier = 1.0f;
    }

    [System.Serializable]
    public class IncomeGeneratorComponentStaticData : IMapEntityComponentStaticData
    {
        public IncomeGeneratorLevelDefinition[] IncomePerLevel;
    }

    public static class IncomeGeneratorComponentOverridableDataExtensions
    {
        /// <summary>
        /// Picks the table with the highest level not above the requested one. With tables at
        /// levels 1 and 3, level 2 uses the level-1 table and level 5 uses the level-3 table. Max
        /// throws when the array is empty or every table is above the requested level.
        /// </summary>
        public static IncomeDefinition GetDefinitionForLevel(
            this IncomeGeneratorComponentStaticData data,
            IGameConfig gameConfig,
            IncomeGeneratorComponentOverridableData overridableData,
            ICommonAdventureFacade adventureFacade,
            int level,
            int teamId,
            int entityId,
            BuildSiteSize? size = null)
        {
            int definitionLevel = data.IncomePerLevel
                .Where(x => level >= x.Level)
                .Max(x => x.Level);

            // Scaling below writes into the result of GetCopy rather than into the stored table
            // entry.
            var definition = data.IncomePerLevel
                .First(x => x.Level == definitionLevel)
                .Definition.GetCopy();

            // Troops
            var registerTroops = new List<TroopIncome>();

            float troopMultiplier =
                gameConfig.TryGetValue("towns.troopIncomeMultiplier", 1.0f);

            // Troops are produced only when the table has some, the entity has a building size and
            // it has an owning team; otherwise the result holds no troops.
            if (definition.Troops is
                {
                    Length: > 0
                } && size != null && teamId != -1)
            {
                // Filter by Required Research
                var researchIds = adventureFacade.Research.GetGlobalAndLocal(teamId, entityId)
                    .Select(x => x.Type).ToList();

                definition = definition.FilterByRequiredResearch(researchIds);

                var (transferToSize, percentChange) = GetAdditionalTroopsGenerated(
                    size.Value, adventureFacade.Teams.Get(teamId));

                // Each troop is scaled by the multipliers, then raised by the flat bonus, then by
                // the percentage, with rounding after each multiplication. Example: size 10 with
                // multiplier 1.5 and config 1.0 gives 15; a flat bonus of 2 gives 17; +20% gives
                // 20.4, which rounds to 20. Mathf.RoundToInt sends exact halves to the even
                // neighbour.
                for (int i = 0; i < definition.Troops.Length; i++)
                {
                    var troopIncome = definition.Troops[i];
                    troopIncome.Reference.Size = Mathf.RoundToInt(
                        troopIncome.Reference.Size * overridableData.Multiplier * troopMultiplier);

                    troopIncome.Reference.Size += transferToSize;
                    troopIncome.Reference.Size = Mathf.RoundToInt(
                        troopIncome.Reference.Size * (1.0f + percentChange));

                    registerTroops.Add(troopIncome);
                }
            }


            // Resources
            var registerResources = new List<Resource>();

            // Resources ignore research and dwelling stats and use only the two multipliers.
            // Example: 5 × 1.5 × 1.0 = 7.5, which rounds to 8.
            float resourceMultiplier =
                gameConfig.TryGetValue("towns.resourceIncomeMultiplier", 1.0f);

            if (definition.Resources is
                {
                    Length: > 0
                })
            {
                for (int i = 0; i < definition.Resources.Length; i++)
                {
                    definition.Resources[i].Amount = Mathf.RoundToInt(
                        definition.Resources[i].Amount * overridableData.Multiplier * resourceMultiplier);
                }

                registerResources.AddRange(definition.Resources);
            }

            return new IncomeDefinition(registerResources, registerTroops);
        }

        /// <summary>
        /// The flat bonus starts as the all-dwelling stat's base plus its modifier, and the
        /// percentage starts as its percent modifier. The matching size stat is then added on top.
        /// Example: all-dwelling gives 1+1 and 0.10, small gives 0+1 and 0.05, so a small site gets
        /// 3 and 0.15. Sizes outside the three cases get only the all-dwelling part.
        /// </summary>
        private static (int, float) GetAdditionalTroopsGenerated(
            BuildSiteSize size, ITeamState teamState)
        {
            int transferToSize =
                teamState.Stats.AllDwellingIncrease.OriginalValue +
                teamState.Stats.AllDwellingIncrease.ValueModifier;

            float percentChange =
                teamState.Stats.AllDwellingIncrease.PercentModifier;

            switch (size)
            {
                case BuildSiteSize.Small:
                    transferToSize +=
                        teamState.Stats.SmallDwellingIncrease.OriginalValue +
                        teamState.Stats.SmallDwellingIncrease.ValueModifier;

                    percentChange +=
                        teamState.Stats.SmallDwellingIncrease.PercentModifier;
                    break;
                case BuildSiteSize.Medium:
                    transferToSize +=
                        teamState.Stats.MediumDwellingIncrease.OriginalValue +
                        teamState.Stats.MediumDwellingIncrease.ValueModifier;

                    percentChange +=
                        teamState.Stats.MediumDwellingIncrease.PercentModifier;
                    break;
                case BuildSiteSize.Large:
                    transferToSize +=
                        teamState.Stats.LargeDwellingIncrease.OriginalValue +
                        teamState.Stats.LargeDwellingIncrease.ValueModifier;

                    percentChange +=
                        teamState.Stats.LargeDwellingIncrease.PercentModifier;
                    break;
            }

            return (transferToSize, percentChange);
        }
    }
}
