/*
 * Turns the map's lose-condition definitions into per-team objectives and keeps them in step with
 * the commanders. Initialize subscribes to map replacement, language changes, commander additions
 * and commander conversions, then builds the list once. Rebuild throws the list away and
 * regenerates it. The commander handlers add or remove single entries and raise the matching
 * events. GetAllForTeam reads the shared _objectives list, and Dispose detaches the same four
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat.AdventureMapMetadata;
using SongsOfConquest.Common.Localization;
using Zenject;
using Objective = SongsOfConquest.Common.Objectives.Objective;

namespace SongsOfConquest.Common.Objectives
{
    public class LoseConditionObjectiveManager : IObjectiveProvider, IInitializable, IDisposable
    {
        /// <summary>
        /// Raised with the new objective and a flag telling listeners whether to show effects:
        /// AddCommander passes true for a newly added commander and false after a conversion.
        /// </summary>
        public Action<TeamObjective, bool> OnObjectiveAdded { get; set; }
        public Action<TeamObjective> OnObjectiveUpdated { get; set; }
        public Action<TeamObjective, bool> OnObjectiveRemoved { get; set; }

        /// <summary>
        /// Each entry keeps the lose-condition definition it came from, so the commander handlers
        /// can find entries by team, type and commander.
        /// </summary>
        private List<LoseConditionObjective> _objectives = new();
        
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IWielderLookup _wielderLookup;
        private readonly ILocalizationHandler _localizationHandler;

        [Inject]
        public LoseConditionObjectiveManager(
            ICommonAdventureFacade adventureFacade,
            IWielderLookup wielderLookup,
            ILocalizationHandler localizationHandler)
        {
            _adventureFacade = adventureFacade;
            _wielderLookup = wielderLookup;
            _localizationHandler = localizationHandler;
        }

        public void Initialize()
        {
            _adventureFacade.Level.OnMapReplaced += Rebuild;
            _adventureFacade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderConverted += HandleCommanderConverted;
            // Titles are localized text fixed when an objective is created, so a language change
            // rebuilds the list to resolve them again.
            _localizationHandler.OnLanguageChanged += Rebuild;

            // Builds the initial list after subscribing; Rebuild itself raises no added or removed
            // events.
            Rebuild();
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderConverted -= HandleCommanderConverted;
            _adventureFacade.Level.OnMapReplaced -= Rebuild;
            _localizationHandler.OnLanguageChanged -= Rebuild;
        }

        public IEnumerable<Objective> GetAllForTeam(int teamId)
        {
            return _objectives
                .Where(x => x.teamId == teamId)
                .Select(x => x.objective);
        }

        /// <summary>
        /// Regenerates the list from scratch by checking, for each team, every definition whose
        /// Team matches it. CommanderCantDie yields an objective only if that commander is
        /// currently among the team's commanders, WinBeforeRound always yields one, and other types
        /// are skipped.
        /// </summary>
        public void Rebuild()
        {
            _objectives.Clear();
            
            var mapData = _adventureFacade.Level.GetMap();
            var teamStates = _adventureFacade.Teams.All;

            foreach (var team in teamStates)
            {
                foreach (var loseCondition in mapData.Metadata.LoseConditionDefinitions.Where(x => x.Team == team.Id))
                {
                    switch (loseCondition.Type)
                    {
                        case LoseConditionType.CommanderCantDie:
                            // A commander missing at rebuild time gets its objective later, when
                            // HandleCommanderAdded runs for it.
                            if (_adventureFacade.Commanders.GetForTeam(team.Id, false).FirstOrDefault(x => x.Reference == loseCondition.Commander) != null)
                            {
                                _objectives.Add(CreateObjective(team.Id, loseCondition));
                            }
                            continue;
                        case LoseConditionType.WinBeforeRound:
                            _objectives.Add(CreateObjective(team.Id, loseCondition));
                            continue;
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// A converted commander first loses the objectives that name its previous reference
        /// (ConvertFrom) on the team stored in its state. It then gets a new objective if a
        /// definition names its current reference, and both steps pass showEffects as false.
        /// </summary>
        private void HandleCommanderConverted(ConvertCommanderCommand.Response response)
        {
            var commander = _adventureFacade.Commanders.Get(response.CommanderId);
            // ToArray takes a snapshot of the matches, so removing from _objectives inside the
            // loop does not break the enumeration.
            foreach (var objective in _objectives.Where(x => x.loseCondition.Team == commander.TeamId && x.loseCondition.Type == LoseConditionType.CommanderCantDie && x.loseCondition.Commander == response.ConvertFrom).ToArray())
            {
                OnObjectiveRemoved?.Invoke(objective, false);
                _objectives.Remove(objective);
            }
            
            AddCommander(commander, false);
        }

        private void HandleCommanderAdded(ICommanderState newState)
        {
           AddCommander(newState);
        }

        /// <summary>
        /// Only the first definition matching team, type and the commander's reference is used, so
        /// at most one objective is added per call; with no match nothing is added and no event
        /// fires.
        /// </summary>
        private void AddCommander(ICommanderState state, bool showEffects = true)
        {
            var loseConditionData = _adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions
                .FirstOrDefault(x =>
                    x.Team == state.TeamId && x.Type == LoseConditionType.CommanderCantDie &&
                    x.Commander == state.Reference);

            if (loseConditionData != null)
            {
                var newObjective = CreateObjective(state.TeamId, loseConditionData);
                _objectives.Add(newObjective);
                OnObjectiveAdded?.Invoke(newObjective, showEffects);
            }
        }

        /// <summary>
        /// Builds the display text and an identifier from team, type and either the commander name
        /// or the round. For example, team 2 with WinBeforeRound at round 10 gives
        /// "2_WinBeforeRound_10".
        /// </summary>
        private LoseConditionObjective CreateObjective(int teamId, LoseCondition loseCondition)
        {
            var title = String.Empty;
            var identifier = String.Empty;

            switch (loseCondition.Type)
            {
                case LoseConditionType.CommanderCantDie:
                {
                    // The commander's display name is localized first and then passed as the
                    // argument of the objective text.
                    var commanderName = _localizationHandler.GetText(_wielderLookup.Get(loseCondition.Commander).NameKey);
                    title = _localizationHandler.GetText("Adventure/ObjectivesHUD/LoseCondition/CommanderCantDie", commanderName);
                    identifier = $"{teamId}_{loseCondition.Type}_{loseCondition.Commander.Name}";
                    break;
                }
                case LoseConditionType.WinBeforeRound:
                    title = _localizationHandler.GetText("Adventure/ObjectivesHUD/LoseCondition/WinBeforeRound", loseCondition.Round);
                    identifier = $"{teamId}_{loseCondition.Type}_{loseCondition.Round}";
                    break;
                default:
                    title = $"{loseCondition.Type} - needs to be supported. Programming needed";
                    break;
            }

            // Lose-condition objectives are marked as not completable and flagged as lose
            // conditions; every other field keeps the Objective default.
            var objective = new Objective()
            {
                identifier = identifier,
                name = title,
                canBeCompleted = false,
                isLoseCondition = true
            };

            return new LoseConditionObjective(loseCondition, teamId, objective);
        }
        
        private class LoseConditionObjective : TeamObjective
        {
            public LoseCondition loseCondition { get; }

            public LoseConditionObjective(LoseCondition loseCondition, int teamId, Objective objective) : base(teamId, objective)
            {
                this.loseCondition = loseCondition;
            }
        }
    }
}
