/*
 * Describes one tier of a spell and turns it into localized tooltip text. EffectType selects the
 * text builder: add-bacteria, teleport or summon. The bacteria and summon builders build a key
 * from the target type, add "/Multiple" when there is more than one target, then pass the key and
 * a parameters dictionary to DetailUtilities.GenerateLocalizationKeyFromInformations before the
 * final lookup. BacteriaLookup, FactionLookup and CasterInfo must be set before drawing, and
 * SummoningDetails must be set for summon tiers.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public class SpellTierDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.Default;

        public bool IsSecondary { get; set; }

        public SpellEffectType EffectType;
        public int Tier;
        public SpellTargetType TargetType;
        public int CircleRadius;
        public BacteriaTypes TargetBacteria;
        public List<SpellBacteria> SpellBacterias = new List<SpellBacteria>();
        public List<IDetails> Bacterias = new List<IDetails>();
        public int NumberOfTargetTiles;
        public bool HasDifferentDurations = false;
        public BacteriaDuration Duration;
        public int NumberOfTargets;
        public int MaxTeleportRange;
        public SpellTeleportDestination TeleportDestination;
        public BattleMapEntityDetails SummoningDetails;
        public IBacteriaLookup BacteriaLookup;
        public IFactionLookup FactionLookup;
        public BacteriaCasterInformation CasterInfo;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(GetLocalizedDescription(loc), FontType.MEDIUM_BOLD, HorizontalAlignment.CENTER, VerticalAlignment.CENTER, FontColor.BLACK)
                .FontColor = FontColor.WHITE;
        }

        public string GetLocalizedDescription(ILocalizationHandler loc)
        {
            var description = string.Empty;

            switch (EffectType)
            {
                case SpellEffectType.AddBacteria:
                    description = GetAddBacteriaText(loc);
                    // The trailing newline becomes a blank line that
                    // SpellDetails.GetLocalizedTierDescription strips out.
                    description += "\n";
                    break;
                case SpellEffectType.Teleport:
                    // The key combines the target type and the destination, and MaxTeleportRange
                    // is passed as the format argument.
                    description = $"Spells/Tooltip/Teleport/Target/{TargetType}/{TeleportDestination}".Localize(loc, MaxTeleportRange);
                    break;
                case SpellEffectType.Summon:
                    description = GetSummonText(loc);
                    break;
                default:
                    // Unhandled effect types return this literal, unlocalized message.
                    description = $"UNHANDLED SPELL EFFECT TYPE:{EffectType}. {nameof(SpellDetails)}";
                    break;
            }

            return description;
        }

        private string GetSummonText(ILocalizationHandler loc)
        {
            var description = string.Empty;

            var parameters = new Dictionary<string, object>();

            if (TargetType == SpellTargetType.TilesInCircle)
            {
                parameters.Add("circleRadius", CircleRadius);
            }

            var multiple = NumberOfTargets > 1;
            // Takes the last '/'-separated segment of the name key; for example, "A/B/C" yields
            // "C".
            var entityName = SummoningDetails.Description.NameKey.Split('/').Last();
            var key = $"Spells/Tooltip/Summon/{TargetType}/{entityName}";

            if (multiple)
            {
                key += "/Multiple";
            }

            // The health parameter is added only when the summoned blueprint has a
            // HealthComponent.
            if (SummoningDetails.Blueprint.TryGetComponentBlueprint<HealthComponent>(out var health))
            {
                parameters.Add("entityHealthPoints", health.Health);
            }
            parameters.Add("numberOfEntities", NumberOfTargets);

            // The bacteria information comes from the summoned entity's own bacteria definitions,
            // not from SpellBacterias.
            var bacteriaInfos = SummoningDetails.BacteriaDefinitions.Select(x => { return BacteriaLookup.GetInformation(x.BacteriaType, CasterInfo); }).ToList();

            // The returned key replaces the one built above and is looked up with the same
            // parameters dictionary.
            key = DetailUtilities.GenerateLocalizationKeyFromInformations(loc, bacteriaInfos, key, parameters, FactionLookup, CasterInfo, BacteriaLookup);

            return description += loc.GetText(key, parameters);
        }

        private string GetAddBacteriaText(ILocalizationHandler loc)
        {
            var parameters = new Dictionary<string, object>();

            var description = string.Empty;

            var tooltipKey = $"Spells/Tooltip/Target/{TargetType}";

            var multipleTargets = false;

            // Troop-like targets use NumberOfTargets to decide "/Multiple", and Tiles uses
            // NumberOfTargetTiles. TilesInCircle passes only the radius, and it and any unlisted
            // type never get the "/Multiple" suffix.
            switch (TargetType)
            {
                case SpellTargetType.Tile:
                case SpellTargetType.Troop:
                case SpellTargetType.SelfTroop:
                case SpellTargetType.Settlement:
                case SpellTargetType.TilesInAlly:
                    multipleTargets = NumberOfTargets > 1;
                    parameters.Add("numberOfTroops", NumberOfTargets);
                    break;
                case SpellTargetType.Tiles:
                    multipleTargets = NumberOfTargetTiles > 1;
                    parameters.Add("numberOfHexagons", NumberOfTargetTiles);
                    break;
                case SpellTargetType.TilesInCircle:
                    parameters.Add("circleRadius", CircleRadius);
                    break;
            }

            var key = tooltipKey;

            if (multipleTargets)
            {
                key += "/Multiple";
            }

            var bacteriaInfos = SpellBacterias.Select(x => { return BacteriaLookup.GetInformation(x.BacteriaType, CasterInfo); }).ToList();
            key = DetailUtilities.GenerateLocalizationKeyFromInformations(loc, bacteriaInfos, key, parameters, FactionLookup, CasterInfo, BacteriaLookup);

            description += loc.GetText(key, parameters);

            return description;
        }

        public void DrawDuration(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // When durations differ between bacterias, no shared divider or duration row is drawn.
            if (EffectType == SpellEffectType.AddBacteria|| EffectType == SpellEffectType.Summon)
            {
                if (!HasDifferentDurations)
                {
                    drawer.AddImageDivider();
                    drawer.AddTextWithHeader("Bacterias/Tooltip/Duration/Duration".Localize(loc), GetLocalizedDuration(loc));
                }
            }
        }

        public string GetLocalizedDuration(ILocalizationHandler loc)
        {
            if (EffectType == SpellEffectType.AddBacteria)
            {
                return Duration.GetLocalizedDuration(loc);
            }
            else if (EffectType == SpellEffectType.Summon)
            {
                // Only an OnStack definition on the summoned blueprint supplies a summon's
                // duration; the type check below decides whether one was found.
                var stackDef = SummoningDetails.Blueprint.BacteriaDefinitions.FirstOrDefault(x => x.BacteriaType == BacteriaTypes.OnStack);

                if (stackDef.BacteriaType == BacteriaTypes.OnStack)
                {
                    // Both flags are passed as false so that only this bacteria's description is
                    // used as the duration text.
                    return DetailUtilities.GetBacteriaDescription(BacteriaLookup.GetDetails(stackDef.BacteriaType, stackDef.DurationType, stackDef.DurationLength,CasterInfo), loc, false, false);   
                }

            }

            // Returned for teleport tiers and for summons without an OnStack definition.
            return string.Empty;
        }
    }
}
