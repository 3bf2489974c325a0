/*
 * Once per turn, moves each AI-controlled team's commanders toward target moods and updates the
 * team's wanted army value. Initialize and Dispose attach and detach the new-turn and game-over
 * handlers on the facade's command events. On each new turn, alive non-passive teams go through
 * Refresh, which updates moods first and then the wanted army value. Moods are assigned by
 * commander order, then eased toward the target at a per-mood rate chosen by the game phase.
 * Current mood values and the wanted army value change only through command requests, while the
 * target mood is written on the commander state directly.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using Zenject;
using static Unity.Mathematics.math;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [UsedImplicitly]
    public class AiCommanderMoodUpdater : IDisposable, IInitializable
    {
        [Inject]
        private readonly ICommonAdventureFacade _adventureFacade;

        [Inject]
        private readonly IAiSettings _aiSettings;
        [Inject] 
        private readonly ICommandProcessor _commandProcessor;

        [Inject]
        private readonly IAiFactoryCollection _aiFactory;

        /// <summary>
        /// Created from the calculator factory on first use and reused after that. Each use
        /// reinitializes it with a team before calculating, so no result carries over between
        /// commanders.
        /// </summary>
        private GamePhaseCalculator _gamePhaseCalculator; 
        private GamePhaseCalculator GamePhaseCalculator  => _gamePhaseCalculator ?? (_gamePhaseCalculator = _aiFactory.Calculator.Create<GamePhaseCalculator>());
        
        /// <summary>
        /// Set once when the game-over event fires and never cleared; after that, new-turn handling
        /// refreshes no more teams.
        /// </summary>
        private bool _isGameOver;

        /// <summary>
        /// Called by Zenject after injection. Dispose must detach the same method groups, or the
        /// facade's events keep invoking this object.
        /// </summary>
        public void Initialize()
        {
            var policyProxy = _adventureFacade.Commands;
            
            policyProxy.OnNewTurn += HandleNewTurn;
            policyProxy.OnGameOver += HandleGameOver;
        }

        public void Dispose()
        {
            var policyProxy = _adventureFacade.Commands;
            
            policyProxy.OnNewTurn -= HandleNewTurn;
            policyProxy.OnGameOver -= HandleGameOver;
        }

        /// <summary>
        /// Walks the teams in the new turn's data and skips dead teams and teams whose AI mode is
        /// Passive. Each remaining team is looked up in the facade's team state before it is
        /// refreshed.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            var turnData = payload.NewTurn;
            foreach (var team in turnData.Teams)
            {
                if(!team.IsAlive)
                    continue;

                var teamState = _adventureFacade.Teams.Get(team.TeamId);
                
                if(teamState.AiMode == AiMode.Passive)
                    continue;
            
                // Checked inside the loop, so after game over the first team that would be
                // refreshed ends the whole handler and no later team is touched.
                if(_isGameOver)
                    return;
                
                Refresh(teamState);
            }
        }

        private void HandleGameOver()
        {
            _isGameOver = true;
        }

        private void Refresh(ITeamState team)
        {
            UpdateMoods(team);
            UpdateWantedArmy(team);
        }

        /// <summary>
        /// Moves the stored wanted army value part of the way toward a target. The target is the
        /// larger of the strongest neutral army value and the strongest enemy player army value,
        /// each scaled by its recruitment multiplier.
        /// </summary>
        private void UpdateWantedArmy(ITeamState team)
        {
            var neutralArmyValueMultiplier = _aiSettings.Adventure.Commander.Recruitment.NeutralArmyValueMultiplier;
            var playerArmyValueMultiplier = _aiSettings.Adventure.Commander.Recruitment.PlayerArmyValueMultiplier;

            var wantedArmyValue = max(_adventureFacade.GetStrongestNeutralArmyValue() * neutralArmyValueMultiplier, _adventureFacade.GetStrongestEnemyPlayerArmyValue(team.Id) * playerArmyValueMultiplier);
            
            // A rising target uses the gain speed and a falling one the lose speed, so the value
            // can climb and drop at different rates. An equal target counts as rising.
            var speed = wantedArmyValue >= team.Ai.WantedArmyValue ? _aiSettings.Adventure.Commander.Recruitment.ArmyValueGainSpeed : _aiSettings.Adventure.Commander.Recruitment.ArmyValueLoseSpeed;

            // Example: stored 1000, target 2000 and speed 0.1 give 1100. The int cast drops any
            // fraction, so 1100.9 would become 1100.
            var newValue = (int)lerp(team.Ai.WantedArmyValue, wantedArmyValue, speed);

            _commandProcessor.SendRequest(new AiSetTeamWantedArmyCommand.Request(team.Id, newValue));
        }

        private void UpdateMoods(ITeamState team)
        {
            // Sorting by Id keeps the commander-to-preset assignment the same from turn to turn,
            // whatever order the facade returns commanders in.
            var commanders = _adventureFacade.Commanders
                .GetForTeam(team.Id)
                .OrderBy(x => x.Id)
                .ToArray();

            // Sets where in the preset list this team starts. Zero or one commanders start at
            // index 0, two commanders use indices 1 and 2, and three or more start at 3, so three
            // commanders use 3, 4 and 5.
            var moodOffset = 0;
            
            if (commanders.Length == 2)
            {
                moodOffset = 1;
            }
            else if (commanders.Length >= 3)
            {
                moodOffset = 3;
            }

            var allStackableMoodCount = _aiSettings.Adventure.Commander.Moods.Length;
            for (var i = 0; i < commanders.Length; i++)
            {
                var commander = commanders[i];
                // Any index past the end of the configured list gets the fallback mood instead,
                // for example the sixth slot when only five presets exist.
                var wantedMood =
                    (AiCommanderMoodContainer)(moodOffset + i >= allStackableMoodCount
                        ? _aiSettings.Adventure.Commander.FallbackMood
                        : _aiSettings.Adventure.Commander.Moods[moodOffset + i]);
                
                // The target is written straight onto the commander's state, while the current
                // mood values are changed only through the requests sent in Modulate.
                commanders[i].Ai.Mood.TargetMood = wantedMood;
                
                ModulateCommanderMood(commander, wantedMood);
            }
        }

        /// <summary>
        /// Recomputes the game phase for the commander's team on every call, then eases each of the
        /// four moods toward the wanted values at a rate that depends on that phase.
        /// </summary>
        private void ModulateCommanderMood(ICommanderState commander, AiCommanderMoodContainer wantedMood)
        {
            GamePhaseCalculator.Reinitialize(_adventureFacade.Teams.Get(commander.TeamId));
            GamePhaseCalculator.Calculate();
            
            // Early play (and None) moves Gather and Recruit fastest. Mid play narrows the gaps.
            // Late play moves Offend fastest while Defend barely shifts.
            switch (GamePhaseCalculator.Phase())
            {
                case AiGamePhase.None:
                case AiGamePhase.Early:
                    Modulate(commander, AiCommanderMood.Gather, wantedMood, 0.07f);
                    Modulate(commander, AiCommanderMood.Offend, wantedMood, 0.01f);
                    Modulate(commander, AiCommanderMood.Defend, wantedMood, 0.03f);
                    Modulate(commander, AiCommanderMood.Recruit, wantedMood, 0.06f);
                    break;
                case AiGamePhase.Mid:
                    Modulate(commander, AiCommanderMood.Gather, wantedMood, 0.05f);
                    Modulate(commander, AiCommanderMood.Offend, wantedMood, 0.02f);
                    Modulate(commander, AiCommanderMood.Defend, wantedMood, 0.02f);
                    Modulate(commander, AiCommanderMood.Recruit, wantedMood, 0.04f);
                    break;
                case AiGamePhase.Late:
                    Modulate(commander, AiCommanderMood.Gather, wantedMood, 0.03f);
                    Modulate(commander, AiCommanderMood.Offend, wantedMood, 0.05f);
                    Modulate(commander, AiCommanderMood.Defend, wantedMood, 0.01f);
                    Modulate(commander, AiCommanderMood.Recruit, wantedMood, 0.03f);
                    break;
                default:
                    // Any phase beyond the four handled throws out of the mood update.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads one mood from the commander's current values and from the preset, moves the
        /// fraction modifier of the way toward the preset, and sends a Set request. Example:
        /// current 0.4, wanted 0.9 and modifier 0.07 give 0.4 + 0.5 × 0.07 = 0.435.
        /// </summary>
        private void Modulate(ICommanderState commander, AiCommanderMood mood, AiCommanderMoodContainer wantedMood, float modifier)
        {
            var moodValue = commander.Ai.Mood.CurrentMood.GetValue(mood);
            var wantedMoodValue = wantedMood.GetValue(mood);
            
            moodValue = lerp(moodValue, wantedMoodValue, modifier);
            
            _commandProcessor.SendRequest(new AiAlterCommanderMoodCommand.Request
            {
                AlterType = AiAlterCommanderMoodCommand.AlterType.Set,
                Mood = mood,
                CommanderId = commander.Id,
                Value = moodValue
            });
        }
    }
}
