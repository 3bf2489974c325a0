/*
 * Turns the map's win conditions into one progress objective per non-neutral team and keeps the
 * numbers current as game commands arrive. Initialize subscribes to map replacement, win-condition
 * completion, team deaths and entity claims, then builds the list. Rebuild regenerates the list
 * without raising events, while the handlers recompute values in place and raise
 * OnObjectiveUpdated. Every objective starts in CreateObjective, which chooses the progress
 * display and the first values by win-condition type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives;
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia.GameConfig;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Objectives.WinConditions
{
    public class WinConditionObjectiveManager : IObjectiveProvider, IInitializable, IDisposable
    {
        public Action<TeamObjective, bool> OnObjectiveAdded { get; set; }
        public Action<TeamObjective> OnObjectiveUpdated { get; set; }
        public Action<TeamObjective, bool> OnObjectiveRemoved { get; set; }

        /// <summary>
        /// Each entry keeps its win condition, so the handlers can select the objectives a command
        /// affects.
        /// </summary>
        private List<WinConditionObjective> _objectives = new();
        
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IGameConfig _gameConfig;

        [Inject]
        public WinConditionObjectiveManager(
            ICommonAdventureFacade adventureFacade,
            IGameConfig gameConfig)
        {
            _adventureFacade = adventureFacade;
            _gameConfig = gameConfig;
        }

        public void Initialize()
        {
            _adventureFacade.Level.OnMapReplaced += Rebuild;
            _adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionCompleted;
            _adventureFacade.Commands.OnTeamKilled += HandleTeamKilled;
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;

            Rebuild();
        }

        public void Dispose()
        {
            _adventureFacade.Level.OnMapReplaced -= Rebuild;
            _adventureFacade.Commands.OnTeamKilled -= HandleTeamKilled;
            _adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionCompleted;
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
        }

        public IEnumerable<Objective> GetAllForTeam(int teamId)
        {
            return _objectives
                .Where(x => x.teamId == teamId)
                .Select(x => x.objective);
        }

        /// <summary>
        /// Neutral teams get no objectives, and every other team gets one per map win condition;
        /// three teams and two conditions give six entries.
        /// </summary>
        public void Rebuild()
        {
            _objectives.Clear();
            
            var mapData = _adventureFacade.Level.GetMap();
            var teamStates = _adventureFacade.Teams.All;

            foreach (var team in teamStates)
            {
                if (team.GetIsNeutral())
                {
                    continue;
                }

                foreach (var winCondition in mapData.Metadata.WinConditions)
                {
                    _objectives.Add(CreateObjective(team.Id, winCondition));
                }
            }
        }

        /// <summary>
        /// The identifier and name key depend only on the win condition, so teams share them and
        /// only teamId tells the entries apart. Any type other than the three handled here throws,
        /// which stops Rebuild partway through.
        /// </summary>
        private WinConditionObjective CreateObjective(int teamId, AdventureWinCondition winCondition)
        {
            var teamObjective = new WinConditionObjective(winCondition, teamId, new Objective()
            {
                identifier = winCondition.ToString(),
                name = $"GameModes/{winCondition}/Objective",
            });

            switch (winCondition)
            {
                case AdventureWinCondition.LastTeamStanding:
                    UpdateLastManStanding(teamObjective);
                    teamObjective.objective.progressType = ObjectiveProgressType.Numbers;
                    break;
                case AdventureWinCondition.Beacons:
                    UpdateBeacons(teamObjective);
                    teamObjective.objective.progressType = ObjectiveProgressType.Numbers;
                    break;
                case AdventureWinCondition.FindTheEntity:
                    teamObjective.objective.progressType = ObjectiveProgressType.NameParam;
                    UpdateFindTheEntity(teamObjective);
                    break;
                default:
                    throw new NotImplementedException($"Missing implementation of {winCondition}");
            }

            return teamObjective;
        }

        /// <summary>
        /// Only beacon claims matter; claims of any other entity are ignored.
        /// </summary>
        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            if (_adventureFacade.MapEntities.Get(payload.MapEntityId).BlueprintId != (ushort)AdventureMapEntities.Beacon)
            {
                return;
            }

            // Both the previous and the new owner are passed, so objectives on either side of the
            // claim are announced.
            UpdateBeacons(payload.PreviousOwnerTeamId, payload.NewTeamId);
        }

        /// <summary>
        /// The killed team's id is not needed because the count is recomputed from all alive
        /// partnerships.
        /// </summary>
        private void HandleTeamKilled(int teamId)
        {
            UpdateLastManStanding();
        }

        /// <summary>
        /// Trigger wins are ignored. For teams in the winning partnership, the objective for that
        /// condition is filled to its max, and an update is raised only if that changed the value.
        /// </summary>
        private void HandleWinConditionCompleted(AdventureGameResult payload)
        {
            if (payload.WinCondition == AdventureWinCondition.Trigger)
            {
                return;
            }

            var winningPartnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(payload.WinningPartnershipId);

            foreach (var wco in _objectives.Where(wco => wco.winCondition == payload.WinCondition && winningPartnership.TeamsInPartnership.Contains(wco.teamId)))
            {
                var currentValue = wco.objective.currentValue;
                wco.objective.currentValue = wco.objective.maxValue;

                if (currentValue != wco.objective.currentValue)
                {
                    OnObjectiveUpdated?.SafeInvoke(wco);
                }
            }
        }

        private void UpdateLastManStanding()
        {
            foreach (var wco in _objectives.Where(x => x.winCondition == AdventureWinCondition.LastTeamStanding))
            {
                if (UpdateLastManStanding(wco))
                {
                    OnObjectiveUpdated?.SafeInvoke(wco);
                }
            }
        }

        /// <summary>
        /// Counts eliminated partnerships against all the others: with 4 partnerships and 2 alive,
        /// max is 3 and current is 3 - 1 = 2. Returns true only if max or current changed, which
        /// decides whether the caller raises an update.
        /// </summary>
        private bool UpdateLastManStanding(WinConditionObjective teamObjective)
        {
            var partnerships = _adventureFacade.Teams.GetAllPartnerships();
            // Clamped at zero, so a map with one partnership or none gives 0 rather than -1.
            var max = math.max(0, partnerships.Count() - 1);
            var aliveTeams = math.max(0, _adventureFacade.Teams.GetAlivePartnerships().Count() - 1);
            var previousMaxValue = teamObjective.objective.maxValue;
            var previousValue = teamObjective.objective.currentValue;
            teamObjective.objective.maxValue = max;
            teamObjective.objective.currentValue = max - aliveTeams;

            return previousMaxValue != teamObjective.objective.maxValue || previousValue != teamObjective.objective.currentValue;
        }

        /// <summary>
        /// Every beacon objective is recalculated, but an update is raised only for teams that are,
        /// or are partnered with, the previous or new owner.
        /// </summary>
        private void UpdateBeacons(int previousTeamId, int newTeamId)
        {
            foreach (var wco in _objectives.Where(x => x.winCondition == AdventureWinCondition.Beacons))
            {
                UpdateBeacons(wco);

                if (CheckTeam(wco.teamId, previousTeamId) || CheckTeam(wco.teamId, newTeamId))
                {
                    OnObjectiveUpdated?.SafeInvoke(wco);
                }
            }

            bool CheckTeam(int a, int b)
            {
                return a == b || _adventureFacade.Teams.IsInPartnership(a, b);
            }
        }

        private void UpdateBeacons(WinConditionObjective teamObjective)
        {
            // The target is the configured share of all beacons, rounded up: 7 beacons at 0.5
            // gives ceil(3.5) = 4.
            var maxBeacons = Mathf.CeilToInt(_adventureFacade.MapEntities.GetAllOfType((ushort)AdventureMapEntities.Beacon).Count() * _gameConfig.GetBeaconsClaimPercentage());
            // The current value is the count returned by the partnership-owned beacon lookup for
            // this objective's team.
            var beaconsClaimed = _adventureFacade.MapEntities.GetAllPartnershipOwnedEntitiesOfType(teamObjective.teamId, (ushort)AdventureMapEntities.Beacon).Count();
            teamObjective.objective.maxValue = maxBeacons;
            teamObjective.objective.currentValue = beaconsClaimed;
        }
        
        /// <summary>
        /// Shows the name key of the first objective-category entity that has an
        /// IPickupAndWinComponent, or an empty string if none has one.
        /// </summary>
        private void UpdateFindTheEntity(WinConditionObjective teamObjective)
        {
            var entities = _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Objective);
            string objectiveEntityName = string.Empty;
            
            foreach (var entity in entities)
            {
                if (entity.HasComponent<IPickupAndWinComponent>())
                {
                   objectiveEntityName = entity.NameKey;
                   break;
                }
            }

            teamObjective.objective.progressText = objectiveEntityName;
        }

        public class WinConditionObjective : TeamObjective
        {
            public AdventureWinCondition winCondition { get; }

            public WinConditionObjective(AdventureWinCondition winCondition, int teamId, Objective objective) : base(teamId, objective)
            {
                this.winCondition = winCondition;
            }
        }
    }
}
