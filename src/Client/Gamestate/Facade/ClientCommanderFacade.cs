/*
 * Client-side commander facade that extends the common one with display data: names, titles,
 * descriptions, portraits and details objects for hostile encounters, the commander panel and the
 * minimap. Get is overridden to consult the fog-of-war memory cache first. Every method here that
 * calls Get therefore resolves a commander remembered as destroyed to its remembered state.
 * Non-playable commanders (hostile, fake, random hostile, map entity) borrow their portrait and
 * name from their troops, from hostile details or from the building that stores them. Troops and
 * artifacts are found by scanning _adventureState for a ParentId or OwnerId equal to the commander
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientCommanderFacade : CommonCommanderFacade, IClientCommanderFacade
    {
        private IArtifactLookup _artifactLookup;
        private IMapEntityManifest _mapEntityManifest;
        private IFogOfWarMemoryCache _fogOfWarMemoryCache;
        private ITroopLookup _troopLookup;
        private ILocalizationHandler _localizationHandler;
        private IPlatformNameManager _platformNameManager;

        [Inject]
        public ClientCommanderFacade(
            IAdventureState adventureState, 
            IFactionLookup factionLookup, 
            ITroopLookup troopLookup,
            IWielderLookup wielderLookup, 
            ILocalizationHandler localizationHandler,
            IPlatformNameManager platformNameManager,
            ICacheManager cacheManager,
            IArtifactLookup artifactLookup,
            DiContainer container,
            IMapEntityManifest mapEntityManifest,
            IGameConfig config, 
            IThreatLevelUtility threatLevelUtility, 
            IFogOfWarMemoryCache fogOfWarMemoryCache
            ) :
            base(
                adventureState,
                cacheManager, 
                factionLookup,
                wielderLookup, 
                container,
                config, 
                threatLevelUtility
                )
        {
            _troopLookup = troopLookup;
            _localizationHandler = localizationHandler ?? throw new ArgumentNullException(nameof(localizationHandler));
            _platformNameManager = platformNameManager;
            _artifactLookup = artifactLookup;
            _mapEntityManifest = mapEntityManifest;
            _fogOfWarMemoryCache = fogOfWarMemoryCache;
        }
        
        public void RebuildCache()
        {
            // Replays each commander's current position through the base UpdatePosition, so
            // position-based data matches the positions held in state.
            foreach(var commander in _adventureState.Commanders)
            {
                UpdatePosition(commander.Id, commander.Position);
            }
        }

        public override ICommanderState Get(int id)
        {
            // If the memory cache holds a destroyed entry for this id, its remembered
            // CommanderState is returned instead of the live state.
            var destroyedCommander = _fogOfWarMemoryCache.GetDestroyedCommander(id);
            if (destroyedCommander == null)
            {
                return base.Get(id);
            }

            return destroyedCommander.CommanderState;
        }

        /// <summary>
        /// Expects id to have a definition, because def is used without a null check. Playable
        /// commanders get a wielder portrait. Hostile, fake and random-hostile commanders use their
        /// first living troop. Map-entity commanders use the first living troop parented to the
        /// building they are stored in.
        /// </summary>
        public IDynamicPortraitLoader GetPortraitLoader(int id)
        {
            var def = GetDefinition(id);
            
            if (def.Usage.IsPlayable())
            {
                return new DynamicPortraitLoader(_wielderLookup, Get(id).Reference);
            }
            
            ITroopState[] troops;
            switch (def.Usage)
            {
                case CommanderUsageType.AsHostile:
                case CommanderUsageType.AsFake:
                case CommanderUsageType.AsRandomHostile:
                    // Troops are matched by ParentId against the commander's own id, and only
                    // troops that are still alive count.
                    troops = _adventureState.Troops
                        .Where(x => x.ParentId == id && x.GetIsAlive())
                        .ToArray();
                    break;
                case CommanderUsageType.AsMapEntity:
                    var commander = Get(id);
                    // For a map-entity commander, the troops belong to its storing building, so
                    // they are matched against StoredBuildingId.
                    troops = _adventureState.Troops
                        .Where(x => x.ParentId == commander.StoredBuildingId && x.GetIsAlive())
                        .ToArray();
                    break;
                default:
                    // Any other non-playable usage throws InvalidOperationException.
                    throw new InvalidOperationException($"Could not get the portrait for a commander with usage:{def.Usage}. Code needs to be written!");
            }

            // When no living troop is found, the fixed TroopReference(0, 0, Vanilla) is used so
            // that a loader is still returned.
            TroopReference troopReference = troops.FirstOrDefault()?.Reference ?? 
                                            new TroopReference(0, 0, TroopUpgradeType.Vanilla);
            return new DynamicPortraitLoader(_troopLookup, troopReference);
        }

        public string GetName(int id)
        {
            // Returns an empty string when no definition exists. For playable commanders, the
            // localized NameKey is used, falling back to the key itself when no text is found.
            var definition = GetDefinition(id);
            if (definition == null)
            {
                return "";
            }

            if (definition.Usage.IsPlayable())
            {
                return _localizationHandler.TryGetText(definition.NameKey, definition.NameKey);
            }
            
            switch (definition.Usage)
            {
                case CommanderUsageType.AsHostile or CommanderUsageType.AsFake or CommanderUsageType.AsRandomHostile:
                    // Hostile kinds take the localized name from close-level hostile details built
                    // by GetHostileDetails.
                    return ((AdventureHostileDetails)GetHostileDetails(id, ScoutingDetailLevel.Close)).GetLocalizedName(_localizationHandler);
                case CommanderUsageType.AsMapEntity:
                    // Single throws unless exactly one map entity state has the commander's
                    // StoredBuildingId. That entity's blueprint name is then used.
                    var stateId = _adventureState.LevelState.MapEntityStates
                        .Single(x => x.Id == Get(id).StoredBuildingId)
                        .BlueprintId;
                    var entityBlueprint = _mapEntityManifest.GetBlueprint(stateId);
                    return _localizationHandler.GetText(entityBlueprint.NameKey);
                default:
                    throw new InvalidOperationException($"Could not get the name for a commander with usage:{definition.Usage}. Code needs to be written!");
            }
        }
        
        public string GetShortName(int id)
        {
            var def = GetDefinition(id);
            // With no definition, the result is a plain id label, for example "Wielder Id: 7" for
            // id 7.
            return def != null ? _localizationHandler.TryGetText(def.ShortNameKey, def.ShortNameKey) : $"Wielder Id: {id}";
        }

        public string GetDescription(int id)
        {
            var def = GetDefinition(id);
            // Unlike GetName, this has no null check on the definition. The same holds for
            // GetTitle.
            return _localizationHandler.TryGetText(def.DescriptionKey, def.DescriptionKey);
        }
        
        public string GetTitle(int id)
        {
            var def = GetDefinition(id);
            return _localizationHandler.TryGetText(def.TitleKey, def.TitleKey);
        }

        public IDetails GetHostileDetails(
            int id, 
            ScoutingDetailLevel scoutingDetailLevel, 
            string scoutingProviderKey = null, 
            int comparisonCommanderId = -1)
        {
            var commander = Get(id);
            // Troops owned by the commander are merged into references before being listed.
            var troops = _adventureState.Troops
                .Where(x => x.ParentId == commander.Id)
                .ToArray()
                .MergeTroopsIntoRefs();

            // -1 means no comparison commander. In that case, no threat level is computed and
            // ThreatLevel.Fair is reported.
            var hasThreatLevel = comparisonCommanderId != -1;
            var threatLevel = hasThreatLevel ? GetThreatLevel(commander.Id, comparisonCommanderId).threatLevel : ThreatLevel.Fair;
            var definition = _wielderLookup.Get(commander.Reference);
            // A wielder with FactionIndex 0 counts as hostile and takes its faction from its first
            // merged troop. If it has no troops, it uses the faction of the default reference
            // TroopReference(1, 0, Vanilla).
            var isHostile = definition.FactionIndex == 0;
            var randomTroop = troops.Count > 0
                ? troops[0]
                : new TroopReference(1, 0, TroopUpgradeType.Vanilla);
            var factionIndex = isHostile
                ? randomTroop.FactionIndex
                : definition.FactionIndex;
            var factionNameKey = FactionLookup.GetFaction(factionIndex).NameKey;
            var team = _adventureState.Teams.FirstOrDefault(x => x.Id == commander.TeamId);
            // This fixed colour is used when the commander's TeamId matches no team in state.
            var teamColor = team?.Colors.Primary ?? new Color32(29, 21, 44, 255);
            var comparisonCommanderShortNameKey = comparisonCommanderId != -1 ? GetDefinition(comparisonCommanderId).ShortNameKey : null;
            // Modifier traces are built only when this debug PlayerPrefs key is set to 1.
            // Otherwise the details get an empty list.
            var showAllModifiers =
                PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;

            var hostileDetails = new AdventureHostileDetails()
            {
                EncounterName = commander.EncounterName,
                CommanderDetails = _wielderLookup.GetDetails(commander.Reference, false),
                Bacterias = commander.Bacterias,
                Troops = troops
                    .Select(troop => FactionLookup.GetTroopDetails(troop, -1))
                    .ToList(),
                ModifierTraces = showAllModifiers
                    ? _adventureState.GetModifierTraces(commander, _localizationHandler, FactionLookup) 
                    : new List<string>(),
                Id = id,
                HasThreatLevel = hasThreatLevel,
                ThreatLevel = hasThreatLevel ? threatLevel : ThreatLevel.Fair,
                IsHostile = isHostile,
                FactionNameKey = factionNameKey,
                BaseFactionNameKey = FactionLookup.GetBaseFactionNameKey(factionIndex),
                ScoutingDetailLevel = scoutingDetailLevel,
                ScoutingProviderKey = scoutingProviderKey,
                TeamColor = teamColor,
                ComparisonCommanderShortNameKey = comparisonCommanderShortNameKey,
                BattlefieldIsOccupied = _adventureState.IsBattlefieldOccupied(),
                TeamName = _platformNameManager.GetName(team)
            };
            return hostileDetails;
        }

        public IDetails GetDetails(int id, bool forAdventureHud) 
        {
            // Delegates to GetDetailsFixed, which builds the full commander panel details.
            return GetDetailsFixed(id, forAdventureHud);
        }

        public IDetails GetDetailsForMinimap(int commanderId)
        {
            var commander = Get(commanderId);
            var definition = _wielderLookup.Get(commander.Reference);
            var team = _adventureState.Teams.FirstOrDefault(x => x.Id == commander.TeamId);
            // Uses the same fallback colour as the other details builders when the team is not
            // found.
            var teamColor = team?.Colors.Primary ?? new Color32(29, 21, 44, 255);

            var details = new PlainTextDetails
            {
                Title = _localizationHandler.GetText(definition.NameKey).Color(teamColor)
            };
            
            return details;
        }

        private IDetails GetDetailsFixed(int id, bool forAdventureHud)
        {
            var commander = Get(id);

            // Troops and artifacts are deferred queries over state, filtered by ParentId and
            // OwnerId matching the commander id.
            var troops = _adventureState.Troops
                .Where(x => x.ParentId == commander.Id);

            var artifacts = _adventureState.Artifacts
                .Where(x => x.OwnerId == commander.Id);
            
            var team = _adventureState.Teams.FirstOrDefault(x => x.Id == commander.TeamId);
            var teamColor = team?.Colors.Primary ?? new Color32(29, 21, 44, 255);
            
            var showAllModifiers =
                PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;

            // SingleOrDefault yields null when the map has no limit for this team, which leaves
            // LevelLimit null. It throws if more than one limit matches the team.
            var levelLimit = _adventureState.LevelState.Map.Metadata.CommanderLevelLimits
                .SingleOrDefault(cll => cll.Team == commander.TeamId);

            var details = new AdventureCommanderDetails()
            {
                CommanderDetails = _wielderLookup.GetDetails(commander.Reference, false),
                CurrentStats = commander.Stats,
                Bacterias = commander.Bacterias,
                Skills = commander.Skills,
                Troops = troops
                    .Select(troop => FactionLookup.GetTroopDetails(troop.Reference, -1))
                    .ToList(),
                Artifacts = artifacts
                    .Select((artifact => _artifactLookup.GetDetails(artifact, new BacteriaCasterInformation()
                    {
                        ScalingLevel = commander.Level,
                        SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
                    })))
                    .ToList(),
                ModifierTraces = showAllModifiers
                    ? _adventureState.GetModifierTraces(commander, _localizationHandler, FactionLookup) 
                    : new List<string>(),
                Level = commander.Level,
                LevelLimit = levelLimit?.Limit,
                MovesLeft = commander.MovesLeft,
                HasUnspentSkillPoints = commander.HasUnspentSkillPoints(),
                Id = id,
                TeamColor = teamColor,
                ForAdventureHUD = forAdventureHud
            };
            return details;
        }
    }
}
