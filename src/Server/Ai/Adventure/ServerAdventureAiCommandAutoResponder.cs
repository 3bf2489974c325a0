/*
 * Drives automatic follow-up actions for computer-controlled teams on the server by reacting to
 * adventure command events. Initialize subscribes three handlers to the facade's command events,
 * and Dispose removes them. In between, each new turn merges troops, equips artifacts and selects
 * skills for AI teams, some hostile join offers are accepted, and battle, XP, skill and
 * commander-removal responses go to their own handlers. A battle result is stored in _storedResult
 * and acted on when the battle is finalized, so the two responses are expected in that order. As a
 * knowledge source it keeps the blackboard passed to Configure, whose only use is clearing a
 * removed commander's selected region.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Server.Ai.Adventure
{
    public class ServerAdventureAiCommandAutoResponder : IInitializable, IDisposable, IKnowledgeSource
    {
        /// <summary>
        /// Sends requests such as hostile join completion and artifact equipping instead of calling
        /// the facade directly; Zenject assigns it by field injection after construction, so it is
        /// not yet set inside the constructor.
        /// </summary>
        [Inject] private ICommandProcessor _commandProcessor = default;
        
        readonly IServerAdventureFacade _adventureFacade;
        
        /// <summary>
        /// Set by each BattleResultCommand response and cleared by HandleFinalizeBattleCommand; a
        /// second battle result arriving before finalization overwrites the first.
        /// </summary>
        IBattleResult _storedResult;
        /// <summary>
        /// Null until Configure is called and again after Dispose; its one use goes through a
        /// null-conditional call.
        /// </summary>
        IBlackboard _blackboard;

        
        public ServerAdventureAiCommandAutoResponder(IServerAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }
        
        public void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnHostileOffersToJoin += HandleHostileOffersToJoin;
            _adventureFacade.Commands.OnCommand += HandleCommandExecuted;
        }
        
        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnHostileOffersToJoin -= HandleHostileOffersToJoin;
            _adventureFacade.Commands.OnCommand -= HandleCommandExecuted;
            _blackboard = null;
        }
        
        /// <summary>
        /// Only teams listed in the new turn payload are processed, each looked up in the facade
        /// and filtered with IsAiPlayer before the three steps run in this order.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            foreach (var sn in payload.NewTurn.Teams)
            {
                var team = _adventureFacade.Teams.Get(sn.TeamId);
                if (team.IsAiPlayer())
                {
                    AutoMergeTroops(team);
                    AutoEquipBestArtifactsForAllCommanders(team);
                    TrySelectSkillsForAllCommanders(team);
                }
            }
        }

        /// <summary>
        /// Acts only when the attacking commander's team is AI controlled and not neutral; the
        /// defending side's team is not checked.
        /// </summary>
        private void HandleHostileOffersToJoin(OnHostileOffersToJoinPayload payload)
        {
            var attackCommander = _adventureFacade.Commanders.Get(payload.AttackingCommanderId);
            if (!IsTeamNonNeutralAiControlled(attackCommander.TeamId)) 
                return;
            
            // Necromancy and Reward offers are accepted at once, then the attacker's troops are
            // auto-merged; any other join type gets no action here.
            switch (payload.Type)
            {
                case Common.Adventure.FightOrFlight.HostileJoinType.Necromancy:
                case Common.Adventure.FightOrFlight.HostileJoinType.Reward:
                    _commandProcessor.SendRequest(new CompleteHostileJoinCommand.Request(payload.AttackingCommanderId, payload.DefendingCommanderId)); 
                    _adventureFacade.Commands.AutoMergeTroops(attackCommander.Id, TroopParentType.Commander);
                    break;
            }
        }

        private void HandleCommandExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case AddCommanderXPCommand.Response addCommanderXpResponse:
                    HandleAddCommanderXPCommand(addCommanderXpResponse);
                    break;
                case BattleResultCommand.Response battleResultResponse:
                    
                    // Stored so HandleFinalizeBattleCommand can later read the statistics, map
                    // entity and claim actions of this battle.
                    _storedResult = battleResultResponse.Result;

                    // A walkover is finalized straight from the result, which clears the stored
                    // result, so a later FinalizeBattleCommand response would only log and return.
                    if (IsWalkover(battleResultResponse))
                        HandleFinalizeBattleCommand();
                    
                    break;
                case FinalizeBattleCommand.Response _:
                    HandleFinalizeBattleCommand();
                    break;
                case AddSkillCommand.Response response:
                    HandleAddSkillCommand(response);
                    break;
                case InstantBattleCommand.Response instantBattleCommand:
                    HandleInstantBatttleCommand(instantBattleCommand);
                    break;
                case KillCommanderCommand.Response killCommanderResponse:
                    HandleKillCommanderCommand(killCommanderResponse);
                    break;
                case RemoveCommanderCommand.Response removeCommanderResponse:
                    HandleRemoveCommanderCommand(removeCommanderResponse);
                    break;
            }
        }

        private void HandleRemoveCommanderCommand(RemoveCommanderCommand.Response response)
        {
            var commander = _adventureFacade.Commanders.Get(response.CommanderId);
            TryRemoveSelectedRegion(commander);
        }

        private void HandleKillCommanderCommand(KillCommanderCommand.Response response)
        {
            var commander = _adventureFacade.Commanders.Get(response.CommanderId);
            TryRemoveSelectedRegion(commander);
        }

        private void HandleAddCommanderXPCommand(AddCommanderXPCommand.Response response)
        {
            // Returns only when neither a level nor a skill point was gained: LevelsGained 0 with
            // SkillpointsGained 1 still continues, while both 0 returns.
            if (response.LevelsGained <= 0 && response.SkillpointsGained <= 0) 
                return;
            
            var commander = _adventureFacade.Commanders.Get(response.CommanderId);
            TrySelectSkillsForCommander(commander);
        }

        void HandleAddSkillCommand(AddSkillCommand.Response response)
        {
            var commander = _adventureFacade.Commanders.Get(response.CommanderId);
            if (commander == null || !IsTeamNonNeutralAiControlled(commander.TeamId)) return;

            // Checking again after each added skill gives a commander with several unspent points
            // another selection round, until HasUnspentSkillPoints returns false.
            TrySelectSkillsForCommander(commander);
        }

        void TryRemoveSelectedRegion(ICommanderState commander)
        {
            if (commander == null)
                return;

            var team = _adventureFacade.Teams.Get(commander.TeamId);
            // The selected region is only cleared from the blackboard for commanders whose team is
            // an AI player; the blackboard is null until Configure runs.
            if (team.IsAiPlayer()) 
                _blackboard?.TryRemoveSelectedRegion(commander);
        }

        /// <summary>
        /// Calls AutoMergeTroops once per holder: every commander of the team, then each town and
        /// each settlement the team originally owned, each with the parent type that matches the
        /// holder.
        /// </summary>
        void AutoMergeTroops(ITeamState team)
        {
            if (!team.IsAiPlayer())
                return;

            var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false);
            foreach (var commander in commanders)
                _adventureFacade.Commands.AutoMergeTroops(commander.Id, TroopParentType.Commander);

            var towns = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Town);
            foreach (var town in towns)
                _adventureFacade.Commands.AutoMergeTroops(town.Id, TroopParentType.MapEntity);

            var settlements = _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Settlement);
            foreach (var settlement in settlements)
                _adventureFacade.Commands.AutoMergeTroops(settlement.Id, TroopParentType.MapEntity);
        }
        
        void AutoEquipBestArtifactsForAllCommanders(ITeamState team)
        {
            if (!team.IsAiPlayer()) return;
            
            var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false);
            foreach (var commander in commanders)
                _commandProcessor.SendRequest(new EquipBestArtifactsCommand.Request(commander.Id));
        }

        /// <summary>
        /// True if either the attacker's or the defender's outcome is Walkover.
        /// </summary>
        bool IsWalkover(BattleResultCommand.Response response)
        {
            return response.Result.Statistics.Attacker.Outcome == BattleOutcome.Walkover || response.Result.Statistics.Defender.Outcome == BattleOutcome.Walkover;
        }

        /// <summary>
        /// False for an unknown team id (null state), for AI mode Off and for neutral teams; this
        /// is a separate check from the IsAiPlayer test used in other handlers.
        /// </summary>
        bool IsTeamNonNeutralAiControlled(int teamId)
        {
            var team = _adventureFacade.Teams.Get(teamId);
            return team != null && team.AiMode != AiMode.Off && !team.GetIsNeutral();
        }

        void TrySelectSkillsForAllCommanders(ITeamState team)
        {
            // Skips null or dead teams and teams failing IsTeamNonNeutralAiControlled;
            // TrySelectSkillsForCommander then checks each commander again.
            if(team == null || !team.IsAlive || !IsTeamNonNeutralAiControlled(team.Id)) return;
            
            var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false);
            foreach (var commander in commanders)
                TrySelectSkillsForCommander(commander);
        }

        /// <summary>
        /// Only the winning team is considered: claim actions are applied to the response's map
        /// entity before the winner's troops are merged.
        /// </summary>
        void HandleInstantBatttleCommand(InstantBattleCommand.Response response)
        {
            if (!IsTeamNonNeutralAiControlled(response.winningTeamId)) return;

            ExecuteClaimActions(response.winningCommanderId, response.mapEntityId, response.claimActions);
            
            _adventureFacade.Commands.AutoMergeTroops(response.winningCommanderId, TroopParentType.Commander);
        }

        /// <summary>
        /// Returns true only when a skill selection was started, meaning the team passed the AI
        /// check and the commander had unspent points; the callers shown ignore the return value.
        /// </summary>
        bool TrySelectSkillsForCommander(ICommanderState commander)
        {
            if (!IsTeamNonNeutralAiControlled(commander.TeamId))
                return false;

            if(!commander.HasUnspentSkillPoints())
                return false;

            _adventureFacade.Commands.InitiateSkillSelectionForCommander(commander.Id);

            return true;
        }
        
        /// <summary>
        /// Needs the result stored from the last BattleResultCommand response; without one it logs
        /// and returns.
        /// </summary>
        void HandleFinalizeBattleCommand()
        {
            if (_storedResult == null)
            {
                UnityEngine.Debug.Log("Handling finalize battle result without any previously stored battle result.");
                return;
            }
            
            // The attacker merges troops, applies claim actions to the battle's map entity and
            // then runs skill selection for all of its team's commanders.
            if (IsTeamNonNeutralAiControlled(_storedResult.Statistics.Attacker.TeamId))
            {
                _adventureFacade.Commands.AutoMergeTroops(_storedResult.Statistics.Attacker.Commander.Id, TroopParentType.Commander);
                ExecuteClaimActions(_storedResult.Statistics.Attacker.Commander.Id, _storedResult.MapEntityId, _storedResult.ClaimActions); 
                TrySelectSkillsForAllCommanders(_adventureFacade.Teams.Get(_storedResult.Statistics.Attacker.TeamId));
            }

            // The defender gets the same merge and skill selection but no claim actions.
            if (IsTeamNonNeutralAiControlled(_storedResult.Statistics.Defender.TeamId))
            {
                _adventureFacade.Commands.AutoMergeTroops(_storedResult.Statistics.Defender.Commander.Id, TroopParentType.Commander);
                TrySelectSkillsForAllCommanders(_adventureFacade.Teams.Get(_storedResult.Statistics.Defender.TeamId));
            }

            // Cleared so each stored result is finalized once.
            _storedResult = null;
        }
        
        /// <summary>
        /// Picks one offered claim action at random: Loot, Disband, Sack and Convert all lead to
        /// the same SiegeConvert call, any other action does nothing, and nothing happens when
        /// GetRandom yields no action.
        /// </summary>
        void ExecuteClaimActions(int attackingCommanderId, int mapEntityId, ClaimMapEntityAction[] actions)
        {
            // set action on siege
            if (actions.GetRandom(out var res))
            {
                if(res == ClaimMapEntityAction.Loot ||
                   res == ClaimMapEntityAction.Disband || 
                   res == ClaimMapEntityAction.Sack || 
                   res == ClaimMapEntityAction.Convert)
                    _adventureFacade.Commands.SiegeConvert(attackingCommanderId, mapEntityId);
            }
        }

        /// <summary>
        /// Always true, so this knowledge source is never switched off.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>
        /// Calling it again replaces the previously stored blackboard.
        /// </summary>
        public void Configure(IBlackboard blackboard)
        {
            _blackboard = blackboard;
        }
    }
}
