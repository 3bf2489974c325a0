/*
 * Turns a battle commander's id into localized names and into a BattleCommanderDetails tooltip
 * object on the client. Each query fetches the commander state through the base class Get. It then
 * maps the commander's Reference through the wielder lookup to a definition. GetDetails also
 * gathers the commander's troops, equipped artifacts, team colour, skills and modifier traces from
 * the battle state and the injected lookups.
 */
using System.Linq;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Statistics;
using UnityEngine;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Facade to be used on the client. Assumes the client has the client logic layer
    /// </summary>
    public class ClientBattleCommanderFacade : CommonBattleCommanderFacade, IClientBattleCommanderFacade
    {
        private IFactionLookup              _factionLookup;
        private readonly IWielderLookup     _wielderLookup;
        private ILocalizationHandler        _localizationHandler;
        private IArtifactLookup             _artifactLookup;
        private IBacteriaLookup             _bacteriaLookup;
        private ISkillLookup                _skillLookup;
        
        public ClientBattleCommanderFacade(
            IBattleState               battleState, 
            IFactionLookup             factionLookup,
            IWielderLookup             wielderLookup,
            ILocalizationHandler       localizationHandler,
            IArtifactLookup            artifactLookup,
            IBacteriaLookup            bacteriaLookup,
            ISkillLookup               skillLookup, ILog log) :
            base(battleState, log)
        {
            _factionLookup          = factionLookup;
            _wielderLookup          = wielderLookup;
            _localizationHandler    = localizationHandler;
            _artifactLookup         = artifactLookup;
            _bacteriaLookup         = bacteriaLookup;
            _skillLookup = skillLookup;
        }
        
        public string GetName(int id)
        {
            return _localizationHandler.GetText(GetDefinition(id).UniqueName);
        }
    
        public string GetShortName(int id)
        {
            return _localizationHandler.GetText(GetDefinition(id).ShortNameKey);
        }
    
        /// <summary>
        /// Shared by both name getters; it dereferences Get(id) directly, so an unknown id is not
        /// handled here.
        /// </summary>
        private ICommanderDefinition GetDefinition(int id)
        {
            var commander = Get(id);
            return _wielderLookup.Get(commander.Reference);
        }
    
        public IDetails GetDetails(int id)
        {
            var commander = Get(id);
            // Troops are matched by CommanderId. This is a lazy query, enumerated once by the
            // Select/ToList below.
            var troops = _battleState.BattleTroops.Where(x => x.CommanderId == commander.Id);
            var artifacts = _battleState.Artifacts.Where(x => x.OwnerId == commander.Id && x.IsEquipped);
            
            // Falls back to a clear colour when no team has the commander's TeamId.
            var color = _battleState.BattleTeams.FirstOrDefault(x => x.Id == commander.TeamId)?.Colors.Primary ?? Color.clear;
            
            var spec = _wielderLookup.Get(commander.Reference).Specializations;
            // Null when the definition has no specializations. These are scaled at level 1
            // regardless of the commander's level, unlike the artifacts below.
            var specializations = spec!=null ? spec.Select(x=> _bacteriaLookup.GetDetails(x.BacteriaType, x.DurationType, x.DurationLength, new BacteriaCasterInformation(){ ScalingLevel = 1})).ToList() : null;

            // Each skill is looked up and goes to exactly one list: Powers when its Variant is
            // Power, otherwise Skills. Troops are sized by the current maximum troop size.
            // Artifacts are scaled by the commander's level and spell damage power.
            BattleCommanderDetails returnObject = new()
            {
                CommanderDetails = _wielderLookup.GetDetails(commander.Reference), 
                CurrentStats     = commander.Stats,
                Bacterias        = commander.Bacterias,
                Skills           = commander.Skills.Where(s => _skillLookup.GetDefinition(s).Variant != SkillVariant.Power).ToList(),
                Powers           = commander.Skills.Where(s => _skillLookup.GetDefinition(s).Variant == SkillVariant.Power).ToList(),
                Specialisations  = specializations,
                Troops           = troops.Select(troop => _factionLookup.GetTroopDetails(troop.Reference, troop.Stats.MaxTroopSize.GetValue())).ToList(),
                Artifacts        = artifacts.Select(artifact => _artifactLookup.GetDetails(artifact, new BacteriaCasterInformation(){ ScalingLevel = commander.Level, SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()})).ToList(),                
                ModifierTraces   = BacteriaModifierExtensions.GetModifierTraces(_battleState, (IBacteriaOwner)commander, _localizationHandler, _factionLookup),
                Id               = id,
                TeamColor        = color,
            };

            return returnObject;
        }
    }
}
