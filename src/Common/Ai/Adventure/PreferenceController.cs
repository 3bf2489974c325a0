/*
 * Chooses new AI preferences for a team when its game phase changes. On each new turn it checks
 * the first of the current teams. When regions are rebuilt, it checks every AI team whose selector
 * state has no entries yet. A pooled GamePhaseCalculator computes the phase, and the selector is
 * only asked when that phase differs from the stored one. A successful selection is written
 * through a facade command and then announced through OnPreferencesChanged.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using Zenject;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class OnPreferencesChangedPayload
    {
        public ITeamState Team { get; }
        public AiSelectorState.Entry[] Preferences { get; }

        public OnPreferencesChangedPayload(ITeamState team, AiSelectorState.Entry[] preferences)
        {
            Team = team;
            Preferences = preferences;
        }
    }
    
    public class PreferenceController : IPreferenceController, IInitializable, IDisposable
    {
        [Inject] private ICommonAdventureFacade _facade;
        [Inject] private IPreferenceSelector _selector;
        [Inject] private IAiPool _aiPool;
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        
        public Action<OnPreferencesChangedPayload> OnPreferencesChanged { get; set; }

        [Inject]
        public PreferenceController() { }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {   
            // Only the first current team is considered on each new turn.
            ITeamState team = _facade.Teams.CurrentTeams.FirstOrDefault();
            TrySelectPreferences(team);
        }

        private void HandleRegionsRebuilt()
        {
            var aiPlayersWithoutPreferences =
                _facade.Teams.All.Where(t => t.IsAiPlayer() && t.Ai.SelectorState.Entries.Any() == false);

            foreach (ITeamState team in aiPlayersWithoutPreferences)
            {
                TrySelectPreferences(team);
            }
        }
        
        private void TrySelectPreferences(ITeamState team)
        {
            GamePhaseCalculator gamePhaseCalculator = _aiPool.Calculator.Take<GamePhaseCalculator>();
            gamePhaseCalculator.Reinitialize(team);
            gamePhaseCalculator.Calculate();            
            var phase = gamePhaseCalculator.Phase();
        
            // The phase is only passed on when selection succeeds. After a failed selection the
            // phases still differ, so the next turn or rebuild tries again.
            if (team.Ai.SelectorState.Phase != phase)
            {
                if (_selector.TrySelectNewPreferences(team, phase, out var preferences)) 
                {
                    _facade.Commands.SetTeamAiPreferences(team.Id, preferences, phase);
                    OnPreferencesChanged.SafeInvoke(new OnPreferencesChangedPayload(team, preferences));
                }
            }
        }

        /// <summary>
        /// Subscribes both handlers; Dispose removes the same two, and it must run to stop further
        /// calls.
        /// </summary>
        public void Initialize()
        {
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _regionManager.OnRegionsRebuilt += HandleRegionsRebuilt;
        }

        public void Dispose()
        {
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _regionManager.OnRegionsRebuilt -= HandleRegionsRebuilt;
        }
    }
}
