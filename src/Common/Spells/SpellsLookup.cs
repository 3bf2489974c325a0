/*
 * Builds the display details of a spell, optionally scaled to a commander. It copies the
 * description, picks the current tier, then produces one tier entry per defined tier with its
 * targeting data. Bacteria and summon effects in each tier are resolved through the bacteria
 * lookup and map entity retriever, using caster information taken from the commander. The
 * remaining methods pass straight through to the spell manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Spells
{
    public class SpellsLookup : ISpellsLookup
    {
        IBacteriaLookup _bacteriasLookup;
        ISpellManifest _manifest;
        IMapEntityManifestRetriever _mapEntityDetailsRetriever;
        IMapEntityManifest _battleMapEntityManifest;

        public SpellsLookup(IBacteriaLookup bacteriasLookup,
            ISpellManifest manifest,
            IMapEntityManifestRetriever mapEntityDetailsRetriever,
            IMapEntityManifest battleMapEntityManifest)
        {
            _bacteriasLookup = bacteriasLookup;
            _manifest = manifest;
            _mapEntityDetailsRetriever = mapEntityDetailsRetriever;
            _battleMapEntityManifest = battleMapEntityManifest;
        }

        /// <summary>
        /// commander may be null, in which case the details describe an unscaled level 1 caster.
        /// </summary>
        public SpellDetails GetDetails(SpellTypes spellType, ICommanderState commander)
        {
            var spellDefinition = _manifest.GetDefinition((ushort)spellType);
            var toReturn = new SpellDetails();

            toReturn.Description.NameKey = spellDefinition.NameKey;
            toReturn.Description.DescriptionKey = spellDefinition.DescriptionKey;
            toReturn.Description.Amount = 1;
            toReturn.Description.Icon = spellDefinition.Icon;

            // Falls back to tier 1 when there is no commander or no tier is available to it. With
            // no commander, available skills are left unset and a level 1 caster is used.
            var currentTier = (commander != null && spellDefinition.GetHighestAvailableTier(commander) is var highestAvailableTier && highestAvailableTier != null) ? highestAvailableTier.Tier : 1;
            if (commander != null)
                toReturn.AvailableSkills = commander.Skills.ToList();
            toReturn.CurrentTier = currentTier;

            // Produces one SpellTierDetails for each defined tier, in definition order, whatever
            // tier the commander currently has.
            for (var tierIndex = 0; tierIndex < spellDefinition.Tiers.Count; tierIndex++)
            {
                var tier = spellDefinition.Tiers[tierIndex];
                var spellTierDetails = new SpellTierDetails();

                spellTierDetails.Tier = tier.Tier;
                spellTierDetails.CircleRadius = tier.CircleRadius;
                spellTierDetails.TargetType = tier.Target;
                spellTierDetails.TargetBacteria = tier.TargetBacteriaType;
                spellTierDetails.NumberOfTargetTiles = tier.RelativeTargetTiles.Count;
                spellTierDetails.NumberOfTargets = tier.AmountOfTargets;
                spellTierDetails.EffectType = tier.EffectType;
                spellTierDetails.TeleportDestination = tier.TeleportDestination;
                spellTierDetails.MaxTeleportRange = tier.MaxTeleportRange;

                spellTierDetails.BacteriaLookup = _bacteriasLookup;
                // CreateCasterInfo returns a new object on each call, so each tier and each
                // bacteria below gets its own caster information.
                spellTierDetails.CasterInfo = CreateCasterInfo(commander);

                // Only bacteria-adding tiers keep their raw bacteria definitions. For other effect
                // types, SpellBacterias is left unset.
                if (tier.EffectType == SpellEffectType.AddBacteria)
                {
                    spellTierDetails.SpellBacterias = tier.Bacterias;
                }
                // Reset for each tier. It tracks the duration of the last bacteria handled within
                // this tier only.
                BacteriaDuration previousDuration = null;

                switch (tier.EffectType)
                {
                    case SpellEffectType.AddBacteria:
                        foreach (var bacteria in tier.Bacterias)
                        {
                            var bacteriaDuration = bacteria.Duration.ToBacteriaDuration();

                            // Compares each bacteria's duration with the one before it in the same
                            // tier. The first tier (index 0) is never flagged. For example, in a
                            // later tier, 2 turns followed by 3 turns sets HasDifferentDurations.
                            if (previousDuration != null && tierIndex != 0)
                            {
                                if (previousDuration.Type != bacteriaDuration.Type ||
                                    previousDuration.Duration != bacteriaDuration.Duration)
                                {
                                    spellTierDetails.HasDifferentDurations = true;
                                }
                            }

                            previousDuration = bacteriaDuration;
                            spellTierDetails.Bacterias.Add(_bacteriasLookup.GetDetails(bacteria.BacteriaType, bacteriaDuration.Type, bacteriaDuration.Duration, CreateCasterInfo(commander)));
                        }
                        break;
                    case SpellEffectType.Summon:
                        // Summoned units are resolved from the blueprint with the same caster
                        // scaling as bacteria.
                        spellTierDetails.SummoningDetails = _mapEntityDetailsRetriever.GetBattleDetailsFromBlueprint(tier.MapEntityToSummon, CreateCasterInfo(commander));
                        break;
                }

                // The tier's duration is that of its last bacteria. It stays null for summon
                // tiers, other effect types, and tiers with no bacteria.
                spellTierDetails.Duration = previousDuration;

                toReturn.Tiers.Add(spellTierDetails);
            }

            return toReturn;
        }

        /// <summary>
        /// Get the Definitions of all Spells defined in the SpellManifest
        /// </summary>
        /// <returns>A list of SpellDefinitions, each with a matching SpellType</returns>
        public List<ISpellDefinition> GetAllSpellDefinitions()
        {
            return _manifest.GetAll();
        }

        public ISpellDefinition GetSpellDefinition(SpellTypes spellType)
        {
            return _manifest.GetDefinition((ushort)spellType);
        }

        /// <summary>
        /// With no commander, only ScalingLevel is set, to 1. Otherwise the commander's level and
        /// current spell damage percent are used.
        /// </summary>
        private static BacteriaCasterInformation CreateCasterInfo(ICommanderState commander)
        {
            if (commander == null)
                return new BacteriaCasterInformation { ScalingLevel = 1 };
            return new BacteriaCasterInformation
            {
                ScalingLevel = commander.Level,
                SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
            };
        }
    }
}
