/*
 * Wraps the shared troop facade with client-only lookups (localized names, visual and audio
 * definitions) and builds AdventureTroopDetails for display. Details come from one of two sources.
 * One is a unit template (faction index, unit index, size, upgrade), which has no owner, team or
 * commander. The other is a live troop fetched by id through the inherited Get, which adds team
 * colour, the parent commander's caster values and optional modifier traces. Both paths resolve
 * the unit's ability through the manifest and switch side panels on before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using TroopReference = SongsOfConquest.Common.TroopReference;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientTroopFacade : CommonTroopFacade, IClientTroopFacade
    {
        private readonly ILocalizationHandler _localizationHandler;
        private readonly IBacteriaLookup _bacteriaLookup;
        /// <summary>
        /// Turns a unit's troop ability into its definition, keyed by the ability enum value cast
        /// to ushort.
        /// </summary>
        private readonly ITroopAbilityManifest _abilityManifest;
        
        public ClientTroopFacade(
            IAdventureState adventureState,
            IFactionLookup factionLookup,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            ILocalizationHandler localizationHandler,
            IBacteriaLookup bacteriaLookup,
            ITroopAbilityManifest abilityManifest) : base(
                adventureState,
                factionLookup,
                aiAdventureDifficultySettings)
        {
            _localizationHandler = localizationHandler;
            _bacteriaLookup = bacteriaLookup;
            _abilityManifest = abilityManifest;
        }
        
        /// <summary>
        /// Both text getters resolve the unit definition for this troop id and translate its name
        /// or description key through the localization handler.
        /// </summary>
        public string GetName(int id) => _localizationHandler.GetText(GetUnitDefinition(id).NameKey);
        public string GetDescription(int id) => _localizationHandler.GetText(GetUnitDefinition(id).DescriptionKey);

        /// <summary>
        /// The visual and audio getters first fetch the live troop by id, then ask the faction
        /// lookup using that troop's reference.
        /// </summary>
        public IVisualUnitDefinition GetVisualDefinition(int id)
        {
            var troop = Get(id);
            return _factionLookup.GetUnitVisualDefinition(troop.Reference);
        }
        
        public IAudioUnitDefinition GetAudioDefinition(int id)
        {
            var troop = Get(id);
            return _factionLookup.GetUnitAudioDefinition(troop.Reference);
        }
        
        /// <summary>
        /// Builds details for a template rather than a placed troop, so TeamColor is clear, Id is
        /// 0, ModifierTraces is null and caster ScalingLevel is fixed at 1.
        /// </summary>
        public AdventureTroopDetails GetDetails(
            int factionIndex,
            int unitIndex,
            int size,
            TroopUpgradeType upgradeType,
            int bacteriaAlteredMaxTroopSize)
        {
            var unit = _factionLookup.GetUnit(factionIndex, unitIndex, upgradeType);
            
            // A unit whose TroopAbility is None gets a null AbilityDefinition; any other value is
            // cast to ushort and used as the manifest key.
            var ability = unit.TroopAbility != TroopAbilityType.None ? _abilityManifest.GetDefinition((ushort)unit.TroopAbility) : null;
            var details = new AdventureTroopDetails
            {
                TroopDetails = _factionLookup.GetTroopDetails(
                    factionIndex,
                    unitIndex,
                    size,
                    upgradeType,
                    bacteriaAlteredMaxTroopSize),
                TroopStats = unit.Stats.GetCopy(),
                ModifierTraces = null,
                TeamColor = Color.clear,
                Id = 0,
                Bacterias = unit.Bacterias,
                BacteriaLookup = _bacteriaLookup,
            };
            // Assigned after the initializer; only ScalingLevel is set here, unlike the id
            // overload, which also fills SpellDamagePowerPercent.
            details.CasterInformation = new BacteriaCasterInformation
            {
                ScalingLevel = 1,
            };
            details.AbilityDefinition = ability;
            details.SetUseSidePanels(true);
            return details;            
        }

        /// <summary>
        /// Unpacks the reference's faction, unit, size and upgrade into the template overload;
        /// bacteriaAlteredMaxTroopSize passes through unchanged.
        /// </summary>
        public AdventureTroopDetails GetDetails(TroopReference r, int bacteriaAlteredMaxTroopSize) =>
            GetDetails(r.FactionIndex, r.UnitIndex, r.Size, r.UpgradeType, bacteriaAlteredMaxTroopSize);

        /// <summary>
        /// Builds details for a live troop: its own stats object, bacterias and team colour are
        /// used, and its current MaxTroopSize value feeds the troop details.
        /// </summary>
        public AdventureTroopDetails GetDetails(int id)
        {
            var troop = Get(id);
            // Single throws if no team, or more than one, has the troop's TeamId, so the troop
            // must match exactly one team in the adventure state.
            var team = _adventureState.Teams.Single(x => x.Id == troop.TeamId);
            // A commander is found only when the troop's parent is a commander with that id;
            // otherwise the result is null.
            var commander = _adventureState.Commanders.FirstOrDefault(x =>
                troop.ParentType == TroopParentType.Commander && x.Id == troop.ParentId);
            
            // Modifier traces are gathered only when this preference is exactly 1; a missing key
            // or any other value gives an empty list rather than null.
            var showExtensiveInformation = PlayerPrefs.GetInt(Settings.ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;
            
            var unit = _factionLookup.GetUnit(troop.Reference);
            
            var ability = unit.TroopAbility != TroopAbilityType.None ? _abilityManifest.GetDefinition((ushort)unit.TroopAbility) : null;
            var details = new AdventureTroopDetails
            {
                TroopDetails = _factionLookup.GetTroopDetails(
                    troop.Reference,
                    troop.Stats.MaxTroopSize.GetValue()),
                TroopStats = troop.Stats,
                ModifierTraces = showExtensiveInformation ? 
                    _adventureState.GetModifierTraces(troop, _localizationHandler, _factionLookup) : 
                    new List<string>(),
                TeamColor = team.Colors.Primary,
                Id = id,
                Bacterias = troop.Bacterias,
                BacteriaLookup = _bacteriaLookup,
                CasterInformation = new BacteriaCasterInformation
                {
                    ScalingLevel = commander?.Level ?? 1,
                    SpellDamagePowerPercent = commander?.Stats.SpellDamagePowerPercent.GetValue() ?? 0,
                },
                AbilityDefinition = ability,
            };
            details.SetUseSidePanels(true);
            return details;
        }
    }
}
