/*
 * Gives weighted AI options debug metadata and readable descriptions of game objects for logging.
 * Four services arrive by Zenject field injection, so an instance built without injection cannot
 * use MinConsiderationsPerFrame or the PrettyDebug helpers that need them. Subclasses must supply
 * TeamId, while Sorting, Icon, Name and Position have defaults they may override.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Options
{
    public abstract class DebuggableWeightedAiOption<T> : AbstractWeightedAiOption<T>, IAiDebuggableOption
        where T : class, IDecisionInput
    {
        [Inject]
        private IFactionLookup _factionLookup = null!;

        [Inject]
        private ILocalizationHandler _localization = null!;

        [Inject]
        private IAiSettings _settings = null!;

        [Inject]
        private IPlatformNameManager _platformNameManager = null!;

        public abstract int TeamId { get; }
        public virtual int Sorting => 0;

        public virtual byte Icon { get; }
        /// <summary>
        /// Defaults to the runtime class name, so each subclass logs under its own type name unless
        /// it overrides this.
        /// </summary>
        public virtual string Name => GetType().Name ?? "";
        /// <summary>
        /// Null unless a subclass overrides it; Icon likewise defaults to 0.
        /// </summary>
        public virtual Vector2Int? Position { get; }

        /// <summary>
        /// Read from the settings on every access, so it always reflects the current setting.
        /// </summary>
        protected override float MinConsiderationsPerFrame => _settings.Processing.MinNumConsiderationsPerFrame;

        //Non-interface functions for troubleshooting and logging
        protected string PrettyDebug(IBattleTroopState troop)
        {
            // Looks up the unit by faction, unit index and upgrade type, then localizes its name
            // key. For a troop with id 5 on team 1 this gives "<name> (ID:5, Team: 1)".
            var unit = _factionLookup.GetUnit(troop.Reference.FactionIndex, troop.Reference.UnitIndex,
                troop.Reference.UpgradeType);
            return $"{_localization.GetText(unit.NameKey)} (ID:{troop.Id}, Team: {troop.TeamId})";
        }

        protected string PrettyDebug(IMapEntity mapEntity)
        {
            var mes = "Unknown";
            // Stays "Unknown" unless the entity resolves to an adventure map entity, whose string
            // form is used instead.
            if (mapEntity.TryGetAdventureMapEntity(out var me)) mes = $"{me}";
            return $"{mes} (ID: {mapEntity.Id})";
        }

        protected string PrettyDebug(ICommanderState commander)
        {
            return $"{PrettyDebug(commander.Reference)} (ID: {commander.Id}, Team: {commander.TeamId})";
        }

        protected string PrettyDebug(CommanderReference commander)
        {
            return commander.Name;
        }
        
        protected string PrettyDebug(ITeamState teamState)
        {
            return $"{_platformNameManager.GetName(teamState)} (ID: {teamState.Id})";
        }
        
        protected string PrettyDebug(SongsOfConquest.Regions.IRegion<SongsOfConquest.Regions.AdventureRegionData> region)
        {
            return $"ID: {region.Id}, Room: {region.Room.Id}";
        }

        protected string PrettyDebug(SkillReference skill)
        {
            return $"{skill.Skill} (Level: {skill.Level})";
        }
    }
}
