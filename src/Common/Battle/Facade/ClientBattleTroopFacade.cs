/*
 * Maps troop ids to localized names, descriptions, visual and audio definitions, tooltip details
 * and formation offsets on the client. Most queries go through the base class Get(id) and then the
 * faction lookup, keyed by the troop's Reference. GetDetails assembles a BattleTroopDetails from
 * the troop state, its team and commander, the unit definition and the ability manifest. It then
 * turns side panels on before returning it.
 */
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map.Cache;
using System;
using System.Linq;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Client-usage-only facade for specifically troops. Assumes that the client is used and this class
    /// is run on the client.
    /// </summary>
    public class ClientBattleTroopFacade : CommonBattleTroopFacade, IClientBattleTroopFacade
    {
        private IFactionLookup             _factionLookup;
        private ILocalizationHandler       _localizationHandler;
        private IMenuIconFactory           _menuIconFactory;
        private readonly IBacteriaLookup   _bacteriaLookup;
        private readonly IBattleCacheManager _battleCacheManager;

        private ITroopAbilityManifest _abilityManifest;
        
        /// <summary>
        /// Built once in the constructor so IsFakeCommander can compare a commander reference
        /// against these three neutral types.
        /// </summary>
        CommanderReference _mrFake;
        CommanderReference _mrGhost;
        CommanderReference _mrBuilding;
        
        public ClientBattleTroopFacade(
            IBattleState               battleState, 
            ICommonBattleLevelFacade   battleLevelFacade,
            ICommonBattleMapEntityFacade battleMapEntityFacade,
            IFactionLookup             factionLookup,
            ILocalizationHandler       localizationHandler,
            IBattleCacheManager        cacheManager,
            IMenuIconFactory           menuIconFactory,
            IBacteriaLookup            bacteriaLookup,
            ITroopAbilityManifest      abilityManifest) :

            base(battleState, battleLevelFacade, battleMapEntityFacade, cacheManager)
        {
            // Only the faction lookup and localization handler are null-checked; the other
            // dependencies are stored as given.
            _factionLookup = factionLookup ?? throw new ArgumentNullException(nameof(factionLookup));
            _localizationHandler = localizationHandler ?? throw new ArgumentNullException(nameof(localizationHandler));
            _menuIconFactory     = menuIconFactory;
            _bacteriaLookup      = bacteriaLookup;
            _battleCacheManager = cacheManager;
            _abilityManifest     = abilityManifest;
            
            _mrFake = new CommanderReference(NeutralCommanderTypes.FakeCommander);
            _mrGhost = new CommanderReference(NeutralCommanderTypes.NeutralGhosts);
            _mrBuilding = new CommanderReference(NeutralCommanderTypes.BuildingTiles);
        }

        /// <summary>
        /// True when the reference equals any of the three neutral references.
        /// </summary>
        private bool IsFakeCommander(CommanderReference commanderReference)
        {
            return commanderReference.Equals(_mrFake) || commanderReference.Equals(_mrGhost) ||
                   commanderReference.Equals(_mrBuilding);
        }
 
        /// <summary>
        /// troopSize selects the plural form, e.g. a singular name for 1 and a plural one for
        /// larger sizes.
        /// </summary>
        public string GetName(int id, int troopSize)
        {
            return _localizationHandler.GetPluralTextGeneric(GetDefinition(id).NameKey, troopSize);
        }
    
        public string GetDescription(int id)
        {
            return _localizationHandler.GetText(GetDefinition(id).DescriptionKey);
        }
        
        private IUnitDefinition GetDefinition(int id)
        {
            return _factionLookup.GetUnit(Get(id).Reference);
        }

        public IVisualUnitDefinition GetVisualDefinition(int id)
        {
            return _factionLookup.GetUnitVisualDefinition(Get(id).Reference);
        }

        /// <summary>
        /// Unlike the other accessors, this one tolerates an unknown id and returns null.
        /// </summary>
        public IAudioUnitDefinition GetAudioDefinition(int id)
        {
            var troop = Get(id);
            return troop != null ? _factionLookup.GetUnitAudioDefinition(troop.Reference) : null;
        }
        
        public BattleTroopDetails GetDetails(int id)
        {
            var troop = Get(id);
            var team = _battleState.BattleTeams.FirstOrDefault(x => x.Id == troop.TeamId);

            // The debug preference must equal exactly 1; it defaults to 0, so modifier traces stay
            // null unless it is enabled.
            bool visShowAllBacterias = PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey,0) == 1;

            // The commander is dereferenced below for IsFakeCommander and CasterInformation, so
            // the troop needs a commander with a matching CommanderId.
            var commander = _battleState.BattleCommanders.FirstOrDefault(x => x.Id == troop.CommanderId);
            var def       = GetDefinition(troop.Id);

            ITroopAbilityDefinition abilityDefinition = null;
            // An ability definition is fetched only when the unit has one; the enum value is cast
            // to ushort as the manifest key.
            if (def.TroopAbility != TroopAbilityType.NoAbility)
                abilityDefinition = _abilityManifest.GetDefinition((ushort) def.TroopAbility);

            // TroopDetails is sized by the troop's current Stats.Size, whereas the commander
            // facade uses maximum troop size. Caster scaling comes from the owning commander's
            // level and spell damage power.
            BattleTroopDetails returnObject = new BattleTroopDetails()
            {
                TroopState           = troop,
                TroopDetails         = _factionLookup.GetTroopDetails(troop.Reference, troop.Stats.Size),
                Bacterias            = troop.Bacterias,
                Restrictions         = troop.Restrictions,
                ModifierTraces       = visShowAllBacterias ? BacteriaModifierExtensions.GetModifierTraces(_battleState, (IBacteriaOwner)troop, _localizationHandler, _factionLookup) : null,
                TeamColor            = team?.Colors.Primary ?? Color.white,
                Id                   = id,
                CurrentHealth        = troop.CurrentHealth,
                Icon                 = _menuIconFactory.GetTroopIcon(),
                BacteriaLookup       =  _bacteriaLookup,
                IsFakeCommander      = IsFakeCommander(commander.Reference),
                CasterInformation    = new BacteriaCasterInformation(){ ScalingLevel = commander.Level, SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()},
                AbilityDefinition    = abilityDefinition,
                TroopAbilityIsActivated = troop.HasActivatedAbility
                
            };
            
            // Every details object from this facade has side panels enabled, which the traits
            // section forwards to its shared helper.
            returnObject.SetUseSidePanels(true);
            
        return returnObject;
        }
        
        public Vector2 GetCloseTroopOffset(int teamId, Vector2Int point)
        {
            // The offset comes from the team's cached troop distributor for this point, converted
            // with ToInt2 and cast back to Vector2.
            return (Vector2)_battleCacheManager.GetBattleTroopDistributor(teamId).GetOffset(point.ToInt2());
        }
    }
}
