/*
 * Answers questions about artifacts by combining the artifact manifest's data, the localization
 * handler, the client's debug content profile and game-config overrides. Most getters pass
 * straight to the manifest by artifact type. GetDetails gathers name, icon, slot, power color and
 * each bacteria's details into one ArtifactDetails. Random picks are handed to an
 * ArtifactRandomizer built around this lookup, so changes to GetAll, GetTierRange, GetPowerLevel
 * or IsAvailable change what gets rolled.
 */
using SongsOfConquest;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using UnityEngine;
using Random = System.Random;

namespace SongsOfConquest.Common.Artifacts
{
    public class ArtifactLookup : IArtifactLookup
    {
        private readonly ILocalizationHandler _localizationHandler;
        private readonly IArtifactManifest _artifactManifest;
        private readonly IBacteriaLookup _bacteriaLookup;
        private readonly IClientSettings _clientSettings;
        private readonly IGameConfig _gameConfig;
        
        private readonly ArtifactRandomizer _randomizer;
        
        public ArtifactLookup(ILocalizationHandler localizationHandler, IArtifactManifest artifactManifest,
            IBacteriaLookup bacteriaLookup, IClientSettings clientSettings, IGameConfig gameConfig)
        {
            _localizationHandler = localizationHandler;
            _artifactManifest = artifactManifest;
            _bacteriaLookup = bacteriaLookup;
            _clientSettings = clientSettings;
            _gameConfig = gameConfig;

            // The randomizer calls back into this instance for tier ranges, power levels and
            // availability.
            _randomizer = new ArtifactRandomizer(this);
        }

        public string GetLocalizedName(ArtifactTypes type)
        {
            return _localizationHandler.GetText(GetLocalizationNameKey(type));
        }

        public string GetLocalizationNameKey(ArtifactTypes type)
        {
            return _artifactManifest.GetAudioVisual(type).NameKey;
        }

        public string GetLocalizedDescription(ArtifactTypes type)
        {
            return _localizationHandler.GetText(_artifactManifest.GetAudioVisual(type).DescriptionKey);
        }
        
        public GameObject GetPrefab(ArtifactTypes type)
        {
            return _artifactManifest.GetAudioVisual(type).ArtifactPrefab;
        }

        public Sprite GetIcon(ArtifactTypes type)
        {
            return _artifactManifest.GetAudioVisual(type).Icon;
        }

        public bool GetCanDrop(ArtifactTypes type)
        {
            return _artifactManifest.GetAudioVisual(type).CanDrop;
        }

        public Color GetPowerLevelColor(ArtifactTypes type)
        {
            // The color follows the effective power level, so a config override of power also
            // changes the color.
            return _artifactManifest.GetColorForPowerLevel(GetPowerLevel(type));
        }

        public IArtifactDataDefinition GetDefinition(ArtifactTypes type)
        {
            return _artifactManifest.GetData(type);
        }

        public IEnumerable<IArtifactDataDefinition> GetAll()
        {
            return _artifactManifest.GetAll();
        }

        public ArtifactSlot GetSlot(ArtifactTypes type)
        {
            return _artifactManifest.GetData(type).Slot;
        }
        
        public int GetPowerLevel(ArtifactTypes type)
        {
            // The manifest checks the game config for a power-level override before using the
            // artifact's own value.
            return _artifactManifest.GetPowerLevel(type, _gameConfig);
        }

        public int GetPowerLevel(IArtifactDataDefinition definition)
        {
            // Relies on the definition's Id matching the numeric value of its ArtifactTypes entry.
            return GetPowerLevel((ArtifactTypes) definition.Id);
        }

        public ArtifactBacteriaRef[] GetBacterias(ArtifactTypes type)
        {
            return _artifactManifest.GetData(type).Bacterias.ToArray();
        }

        /// <summary>
        /// Uses the artifact state's own equipped flag and the caller's caster information to scale
        /// its bacteria.
        /// </summary>
        public ArtifactDetails GetDetails(IArtifactState state, BacteriaCasterInformation casterInformation
            , ICommandProcessor commandProcessor = null)
        {
            return GetDetails(commandProcessor, state.Type, state.IsEquipped, casterInformation);
        }

        /// <summary>
        /// Describes the artifact as not equipped, with bacteria details at scaling level 1.
        /// </summary>
        public ArtifactDetails GetDetails(ArtifactTypes type, ICommandProcessor commandProcessor = null)
        {
            return GetDetails(commandProcessor, type, false,
                new BacteriaCasterInformation() {ScalingLevel = 1});
        }

        private ArtifactDetails GetDetails(ICommandProcessor commandProcessor, ArtifactTypes type, bool isEquipped,
            BacteriaCasterInformation casterInformation)
        {
            var av = _artifactManifest.GetAudioVisual(type);
            var ad = _artifactManifest.GetData(type);
            var data = _artifactManifest.GetData(type);

            // Each bacteria entry is resolved through the bacteria lookup from its type and
            // duration. The action tooltip is built only when a command processor is given and the
            // artifact has an action; otherwise it stays null.
            return new ArtifactDetails
            {
                NameKey = av.NameKey,
                DescriptionKey = av.DescriptionKey,
                Equipped = isEquipped,
                Icon = av.Icon,
                Bacterias = data.Bacterias.Select(bac =>
                        _bacteriaLookup.GetDetails(bac.BacteriaType, bac.Duration.Type, bac.Duration.Duration
                            , casterInformation))
                    .ToList(),
                PowerLevelColor = GetPowerLevelColor(type),
                Slot = ad.Slot,
                ActionTooltip = commandProcessor != null 
                    ? ad.Action?.GetTooltip(_localizationHandler, commandProcessor) : null
            };
        }

        public ArtifactTypes GetRandomFallback(IEnumerable<IArtifactDataDefinition> allArtifacts, ArtifactCategory category, MinMax powerRange, Random rng)
        {
            return _randomizer.GetRandomFallback(allArtifacts, category, powerRange, rng);
        }
        
        public ArtifactTypes GetRandom(int randomSeed, ArtifactTier tier, ArtifactCategory category)
        {
            return _randomizer.GetRandom(randomSeed, tier, category);
        }

        public MinMax GetTierRange(ArtifactTier tier)
        {
            return _artifactManifest.GetTierRange(tier);
        }
        
        /// <summary>
        /// The checks run in a fixed order. An artifact outside the active content profile is never
        /// available. Otherwise an "artifacts.visible.{type}" config value decides, then
        /// "artifacts.{type}.available", and with neither key the artifact is available. So visible
        /// = false hides an artifact even when available = true.
        /// </summary>
        public bool IsAvailable(ArtifactTypes type)
        {
            var definition = GetDefinition(type);

            if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(definition.ContentProfile))
            {
                return false;
            }
            
            if (_gameConfig.TryGetValue($"artifacts.visible.{type}", out bool visible))
            {
                return visible;
            }

            if (_gameConfig.TryGetValue($"artifacts.{type}.available", out bool available))
            {
                return available;
            }

            return true;
        }

        public bool IsAvailable(IArtifactDataDefinition definition)
        {
            return IsAvailable((ArtifactTypes) definition.Id);
        }
    }
}
