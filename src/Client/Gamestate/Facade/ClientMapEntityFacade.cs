/*
 * Resolves map entities for the client and builds the detail payloads shown for towns and
 * settlements. Get checks the fog-of-war memory cache before the shared lookup, so an entity
 * remembered as destroyed is returned in its remembered state. GetTownDetails builds the full view
 * used for a given team: recruitable troops, upgradable buildings, free build sites, claim
 * progress, buildings under construction, and the stored commander with its troops.
 * GetHostileTownDetails builds a narrower view: merged troop references, owner, threat level
 * against a comparison commander, and takeover progress. Both methods report -1 for level, max
 * level and rounds till takeover when the matching component or claim state is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientMapEntityFacade : CommonMapEntityFacade, IClientMapEntityFacade
    {
        private IFactionLookup _factionLookup;
        private IClientTeamFacade _teams;
        private IClientCommanderFacade _commanders;
        private ILocalizationHandler _localizationHandler;
        private IPlatformNameManager _platformNameManager;
        private IBacteriaLookup _bacteriaLookup;
        private IClientCommandsFacade _commandsFacade;
        private IFogOfWarMemoryCache _fogOfWarMemoryCache;

        public ClientMapEntityFacade(IAdventureState adventureState,
            ITeamProvider teamProvider,
            IClientMapEntityManager entityManager,
            IResearchProvider researchProvider,
            IPartnershipProvider partnershipProvider,
            ICacheManager cacheManager,
            IMapEntityManifest manifest,
            IFactionLookup factionLookup,
            IClientTeamFacade teams,
            IClientCommanderFacade commanders,
            IMapEntityManifestRetriever detailsRetriever,
            ILocalizationHandler localizationHandler,
            IPlatformNameManager platformNameManager,
            IGameConfig config,
            IThreatLevelUtility threatLevelUtility,
            IBacteriaLookup bacteriaLookup,
            IClientCommandsFacade commandsFacade,
            IFogOfWarMemoryCache fogOfWarMemoryCache)
            : base(adventureState, teamProvider, entityManager, researchProvider, partnershipProvider, cacheManager, manifest, factionLookup, detailsRetriever, localizationHandler, config, threatLevelUtility)
        {
            _factionLookup = factionLookup;
            _teams = teams;
            _commanders = commanders;
            _localizationHandler = localizationHandler;
            _platformNameManager = platformNameManager;
            _bacteriaLookup = bacteriaLookup;
            _commandsFacade = commandsFacade;
            _fogOfWarMemoryCache = fogOfWarMemoryCache;
        }


        /// <summary>
        /// An entity the cache remembers as destroyed takes precedence over the base lookup, so
        /// callers get the cached destroyed state for that id.
        /// </summary>
        public override IMapEntity Get(int entityId)
        {
            // first check if this is a destroyed entity
            var destroyedStateEntity =
                _fogOfWarMemoryCache.GetDestroyedEntity(entityId);

            if (destroyedStateEntity != null)
            {
                return destroyedStateEntity;
            }

            return base.Get(entityId);
        }


        /// <summary>
        /// Throws InvalidOperationException unless the category is Settlement or Town. teamId
        /// selects the team whose faction drives the occupied-income text and whose name and
        /// primary colour are reported.
        /// </summary>
        public IDetails GetTownDetails(IMapEntity entity, int teamId)
        {
            if (entity.Category != MapEntityCategory.Settlement && entity.Category != MapEntityCategory.Town)
            {
                throw new InvalidOperationException(
                    "Trying to get details from map entity that is not town!");
            }

            var team = _teams.Get(teamId);
            // Disabled children are dropped here, so they never appear among upgradables, free
            // build sites, constructions or pillaged names.
            var childEntities = this.GetChildEntities(entity.Id).Where(x => x.IsEnabled).ToArray();

            var occupyText = new PlainTextDetails();

            // -1 means no takeover countdown, and only the Raze and Convert states replace it.
            int roundsTillTakeover = -1;
            entity.TryGetCustomNameKey(out var customName);
            var upgradables = new List<string>();

            var recruitmentComponent = entity.GetComponent<ITownRecruitmentPoolComponent>();

            var troops = new List<AdventureTownDetails.TroopAmounts>();

            // A town without a recruitment pool component gets an empty troop list. Otherwise each
            // income entry adds one row with the localized unit name, the currently available
            // count and the income Size.
            if (recruitmentComponent != null)
            {
                foreach (var troopIncome in recruitmentComponent.AllIncomes)
                {
                    var available =
                        recruitmentComponent.GetAvailableTroops(troopIncome.FactionIndex, troopIncome.UnitIndex,
                            troopIncome.UpgradeType);
                    troops.Add(new AdventureTownDetails.TroopAmounts()
                    {
                        LocalizedName = _localizationHandler.GetText(_factionLookup.GetUnit(troopIncome).NameKey),
                        Amount = available,
                        Income = troopIncome.Size
                    });
                }
            }

            var buildListEntitySizeLookup = new Dictionary<BuildSiteSize, int>();
            // A child that can be levelled up is listed only as upgradable. Because of the else,
            // it is never also counted as a build site.
            foreach (var child in childEntities)
            {
                if (_commandsFacade.CanLevelUpMapEntity(child.Id).success)
                {
                    upgradables.Add(_localizationHandler.GetText(child.NameKey));
                }
                else if (child.Category == MapEntityCategory.BuildSite)
                {
                    // A build site counts as free when it has no build-site component or is not
                    // constructing, and free sites are tallied per size. For example, two idle
                    // sites and one constructing site of the same size give that size a count of
                    // 2. Sites whose GetSize returns null are skipped.
                    if (!child.TryGetComponent<IIsBuildSiteComponent>(out var buildSiteComponenent) ||
                        !buildSiteComponenent.IsCurrentlyConstructing)
                    {
                        var buildSiteSize = child.GetSize();
                        if (buildSiteSize != null)
                        {
                            if (!buildListEntitySizeLookup.ContainsKey(buildSiteSize.Value))
                            {
                                buildListEntitySizeLookup[buildSiteSize.Value] = 0;
                            }

                            buildListEntitySizeLookup[buildSiteSize.Value]++;
                        }
                    }
                }
            }

            // Both stay -1 when the entity has no level component.
            int level = -1;
            int maxLevel = -1;

            if (entity.TryGetComponent<ILevelComponent>(out var levelComponent))
            {
                level = levelComponent.Level;
                maxLevel = levelComponent.MaxLevel;
            }

            if (entity.TryGetComponent<IClaimableComponent>(out var claimComponent))
            {
                // Claimed leaves every default in place, and any status outside the four handled
                // ones throws ArgumentOutOfRangeException.
                switch (claimComponent.Status)
                {
                    case MapEntityClaimState.Claimed:
                        break;
                    case MapEntityClaimState.Raze:
                        {
                            // A remaining-rounds result of -1 falls back to the full total. For
                            // example, remaining -1 with a total of 3 shows 3, while remaining 2
                            // shows 2.
                            var turnsUntilRazed = this.GetRoundsLeftUntilRazed(entity.Id);
                            roundsTillTakeover = turnsUntilRazed == -1
                                ? this.GetTotalRoundsToRaze(entity.Id)
                                : turnsUntilRazed;
                            break;
                        }
                    case MapEntityClaimState.Occupy:
                        // Occupy gives no countdown. It fills the occupied-income text from the
                        // viewing team's faction index instead.
                        occupyText.Text =
                            IncomeDefinitionExtensions.GetOccupiedIncomeText(_localizationHandler, entity,
                                team.FactionIndex, _bacteriaLookup);

                        break;
                    case MapEntityClaimState.Convert:
                        {
                            // Same -1 fallback as razing: if no rounds remain on record, the total
                            // rounds to convert is shown.
                            var turnsUntilConverted = this.GetRoundsLeftUntilConvert(entity.Id);
                            roundsTillTakeover = turnsUntilConverted == -1
                                ? this.GetTotalRoundsToConvert(entity.Id)
                                : turnsUntilConverted;
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Each constructing child contributes the name key of the blueprint it is building and
            // the turns left from its build-site component.
            List<IMapEntity> entitiesConstructing =
                childEntities.Where(x => x.GetIsConstructing())
                    .ToList();
            var buildingsInConstruction = new List<(string buildingName, int turnsUntilConstructed)>();

            foreach (var ent in entitiesConstructing)
            {
                var buildSiteComponent = ent.GetComponent<IIsBuildSiteComponent>();
                buildingsInConstruction.Add(new(GetBlueprint(ent.GetBuildingBeingConstructed()).NameKey,
                    buildSiteComponent.TurnsUntilConstructed));
            }

            // These defaults stay when _teams.Get returned null.
            string teamName = "";
            Color teamColor = Color.white;
            if (team != null)
            {
                teamName = _platformNameManager.GetName(team);
                teamColor = team.Colors.Primary;
            }

            // Both description fields receive localized text. The custom name is passed as
            // whatever TryGetCustomNameKey produced, even if it found none.
            var result = new AdventureTownDetails
            {
                Description =
                {
                    NameKey = _localizationHandler.GetText(entity.NameKey),
                    CustomNameKey = _localizationHandler.GetText(customName)
                },

                Town = entity,

                StoredCommander = GetStoredCommander(entity.Id),
                TeamName = teamName,
                TeamColor = teamColor,

                OccupyBonuses = occupyText,

                PillagedBuildingNames = childEntities
                    .Where(x => x.GetIsPillaged())
                    .Select(x => _localizationHandler.GetText(x.NameKey)).ToList(),
                BuildingsInConstruction = buildingsInConstruction,
                RoundsTillTakeover = roundsTillTakeover,
                Level = level,
                MaxLevel = maxLevel,
                UpgradableBuildings = upgradables,
                AvailableTroops = troops,
                BuildSites = buildListEntitySizeLookup
            };

            // Troop details list the stored commander's army first, found by ParentId in the
            // adventure state, and then the town's own stored troops. Each entry keeps its stack
            // size.
            var storedTroops = new List<TroopDetails>();

            if (result.StoredCommander != null)
            {
                result.StoredCommanderName = _commanders.GetName(GetStoredCommander(entity.Id).Id);
                storedTroops.AddRange(_adventureState.Troops.Where(x => x.ParentId == result.StoredCommander.Id)
                    .Select(x => _factionLookup.GetTroopDetails(x.Reference, x.Stats.Size)));
            }

            var storedCommanderTroops = GetStoredTroops(entity);

            // A null or empty stored-troop array adds nothing.
            if (storedCommanderTroops != null && storedCommanderTroops.Length > 0)
            {
                storedTroops.AddRange(
                    storedCommanderTroops.Select(x => _factionLookup.GetTroopDetails(x.Reference, x.Stats.Size)));
            }

            // Modifier traces are only computed when this debug preference equals 1. The default
            // of 0 yields an empty list.
            bool showModifierTracings = PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;
            
            result.Troops = storedTroops;
            result.Bacterias = entity.Bacterias;
            result.Id = entity.Id;
            result.ModifierTraces = showModifierTracings ? _adventureState.GetModifierTraces(_adventureState.GetBacteriaOwner(entity.Id, typeof(IMapEntityState)), _localizationHandler, _factionLookup) : new List<string>();

            return result;
        }

        /// <summary>
        /// Same category check as GetTownDetails. A comparisonCommanderId of -1 disables the threat
        /// level. canBeAttackedByCurrentWielder only survives into the result when the town is
        /// claimed. The scouting arguments are passed through unchanged.
        /// </summary>
        public IDetails GetHostileTownDetails(IMapEntity entity, ScoutingDetailLevel scoutingDetailLevel,
            string scoutingProviderKey = null, int comparisonCommanderId = -1, bool canBeAttackedByCurrentWielder = false)
        {
            if (entity.Category != MapEntityCategory.Settlement && entity.Category != MapEntityCategory.Town)
            {
                throw new InvalidOperationException(
                    "Trying to get details from map entity that is not town!");
            }

            ICommanderState commander = GetStoredCommander(entity.Id);
            List<ITroopState> allStoredTroops = new List<ITroopState>();
            // factionIndex starts at 1 and is overwritten by the commander's team faction, then by
            // the first stored troop's faction. So when both exist, the stored troops decide the
            // base faction name key.
            int factionIndex = 1;

            if (commander != null)
            {
                factionIndex = commander.TeamFactionIndex;
                allStoredTroops.AddRange(_adventureState.Troops.Where(x => x.ParentId == commander.Id));
            }

            var townsMilitiaTroops = GetStoredTroops(entity);
            if (townsMilitiaTroops != null && townsMilitiaTroops.Length > 0)
            {
                factionIndex = townsMilitiaTroops[0].Reference.FactionIndex;
                allStoredTroops.AddRange(townsMilitiaTroops);
            }

            // Commander and stored troops are turned into references by MergeTroopsIntoRefs, and
            // garrison and ballistas are then added through AddAndMerge.
            var troops = allStoredTroops.MergeTroopsIntoRefs();

            troops.AddAndMerge(this.GetGarrison(entity.Id));
            troops.AddAndMerge(this.GetBallistas(entity.Id));

            int teamId = GetOwningTeamId(entity.Id);
            // Only the Claimed status counts as claimed. Without a claimable component the town is
            // not claimed, so the attack flag in the result becomes false.
            bool isClaimed = entity.TryGetComponent<IClaimableComponent>(out var claimComponent) &&
                             claimComponent.Status == MapEntityClaimState.Claimed;
            // An owner id of -1 yields no team, which is reported as "UNKNOWN" in white.
            ITeamState team = teamId != -1 ? _teams.Get(teamId) : null;

            var teamName = team != null ? _platformNameManager.GetName(team) : "UNKNOWN";
            Color teamColor = team != null ? team.Colors.Primary : Color.white;

            var commanderName = commander != null ? _commanders.GetName(GetStoredCommander(entity.Id).Id) : string.Empty;

            // A threat level is computed only when a comparison commander is given and the town
            // has troops or a commander. Otherwise ThreatLevelPayload.none is used.
            bool hasStrengthModifier = troops.Count > 0 || commander != null;

            bool hasThreatLevel = comparisonCommanderId != -1 && hasStrengthModifier;
            string comparisonShortNameKey =
                comparisonCommanderId != -1 ? _commanders.GetShortName(comparisonCommanderId) : string.Empty;
            var threatLevel = hasThreatLevel ? this.GetThreatLevel(comparisonCommanderId, entity.Id) : ThreatLevelPayload.none;

            // True only when the town is not neutral-owned and its original owner is the local
            // team in control.
            bool isOriginalOwner = !IsOwnedByNeutralTeam(entity.Id) && GetOriginalOwningTeamId(entity.Id) == _teams.LocalTeamInControlId;

            int roundsTillTakeover = -1;
            // Only Convert and Raze produce a countdown, with the same fallback to the total when
            // the remaining count is -1. Unlike GetTownDetails, other statuses do not throw here.
            if (entity.TryGetComponent(out IClaimableComponent claimable))
            {
                if (claimable.Status == MapEntityClaimState.Convert)
                {
                    var turnsUntilConverted = this.GetRoundsLeftUntilConvert(entity.Id);
                    roundsTillTakeover = turnsUntilConverted == -1
                        ? this.GetTotalRoundsToConvert(entity.Id)
                        : turnsUntilConverted;
                }
                else if (claimable.Status == MapEntityClaimState.Raze)
                {
                    var turnsUntilRazed = this.GetRoundsLeftUntilRazed(entity.Id);
                    roundsTillTakeover = turnsUntilRazed == -1
                        ? this.GetTotalRoundsToRaze(entity.Id)
                        : turnsUntilRazed;
                }
            }

            int level = -1;
            int maxLevel = -1;
            if (entity.TryGetComponent<ILevelComponent>(out var levelComponent))
            {
                level = levelComponent.Level;
                maxLevel = levelComponent.MaxLevel;
            }

            var baseFactionNameKey = _factionLookup.GetBaseFactionNameKey(factionIndex);

            entity.TryGetCustomNameKey(out var customNameKey);

            bool showModifierTracings = PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;
            // Troop details are built with -1 passed as the size argument instead of a stack size.
            var result = new AdventureHostileTownDetails()
            {
                Description =
                {
                    NameKey = _localizationHandler.GetText(entity.NameKey),
                    CustomNameKey = _localizationHandler.GetText(customNameKey)
                },

                Troops = troops.Select(troop => _factionLookup.GetTroopDetails(troop, -1)).ToList(),

                Town = entity,

                StoredCommander = commander,
                StoredCommanderName = commanderName,

                TeamName = teamName,
                TeamColor = teamColor,

                HasThreatLevel = hasThreatLevel,
                ThreatLevel = threatLevel,

                Bacterias = entity.Bacterias,
                Id = entity.Id,
                ModifierTraces = showModifierTracings ? _adventureState.GetModifierTraces(_adventureState.GetBacteriaOwner(entity.Id, typeof(IMapEntityState)), _localizationHandler, _factionLookup) : new List<string>(),
                BaseFactionNameKey = baseFactionNameKey,
                ScoutingDetailLevel = scoutingDetailLevel,
                ScoutingProviderKey = scoutingProviderKey,
                IsOriginalOwner = isOriginalOwner,
                RoundsTillTakeover = roundsTillTakeover,
                Level = level,
                MaxLevel = maxLevel,

                CanBeAttackedByCurrentWielder = canBeAttackedByCurrentWielder && isClaimed,
                ComparisonCommanderShortNameKey = comparisonShortNameKey,
                BattlefieldIsOccupied = _adventureState.IsBattlefieldOccupied()
            };

            return result;
        }
    }
}
