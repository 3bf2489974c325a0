/*
 * Applies the outcome of an adventure battle back to the adventure state and tears the battle
 * down. On the server, the request is rejected with the BattleIsAlreadyFinalized code once the
 * battle is finalized or has no commanders. The builder resolves winner and loser and hands them,
 * with per-troop size changes, to IBattleFinalizer. It then queues follow-up requests that reset
 * AI modes, sync spell quickbars, mark teams as out of battle and end the non-aggression pact both
 * ways, before clearing the battle facade. Its response, run locally and remotely, sets the
 * finalized flag that the validator checks.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using System;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using ICommonAdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Battle
{
	public class FinalizeBattleCommand : ICommandContainer
	{
		#region General
		/// <summary>
		/// Failure code returned by the validator when a battle is finalized a second time on the
		/// server.
		/// </summary>
		public const byte BattleIsAlreadyFinalized = 13;
		#endregion

        #region Server

        #region Request

		public class Request : ICommandRequest
		{

		}

		#endregion

		#region Request Validator

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			#region Dependencies

			[Inject] private ICommonBattleFacade _battleFacade;

			#endregion

			#region Members

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// A battle with no commanders is treated as already finalized too.
				var isSharedInBattleResult = _battleFacade.IsBattleFinalized || _battleFacade.Commanders.All.Count == 0;
				
				// Only server-side validation rejects; client-side validation always succeeds.
				if (info.isValidatingOnServer && isSharedInBattleResult)
				{
					return Fail(BattleIsAlreadyFinalized);
				}
				
				return Succeed();
			}

			#endregion
		}

		#endregion

		#region Response Builder

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			#region Dependencies

			[Inject] private ICommonBattleFacade _battleFacade;
			[Inject] private ICommonAdventureFacade _adventureFacade;
			[Inject] private IWielderLookup _wielderLookup;
			[Inject] private IBattleFinalizer _battleFinalizer;

			#endregion

			#region Members

			protected override void BuildResponse(Request request, int clientID)
			{
				// Cleared before the game-mode check, so non-adventure battles are also marked
				// inactive.
				_battleFacade.IsBattleActive = false;

				// Outside adventure mode nothing is applied and no response is added, so this
				// builder's executor does not run and the facade is not cleared.
				if (_battleFacade.GameMode != GameMode.Adventure)
				{
					return;
				}

				// Same rule as BattleGameOverCommand: the attacker wins only when the defending
				// team has no living troops.
				var winningCommander = IsTeamDead(_battleFacade.Teams.DefendingTeam.Id)
					? _battleFacade.Commanders.Attacker
					: _battleFacade.Commanders.Defender;
				
				if (winningCommander == null)
				{
					throw new NullReferenceException("Unable to locate the winning battle commander");
				}
				
				var losingCommander = winningCommander == _battleFacade.Commanders.Attacker
					? _battleFacade.Commanders.Defender
					: _battleFacade.Commanders.Attacker;
				
				if (losingCommander == null)
				{
					throw new NullReferenceException("Unable to locate the winning battle commander");
				}

				var canApplyBattleState = true;
				
				// In online games, if either side's adventure team is no longer alive, finalizing
				// against the adventure state is skipped, but the follow-up requests below are
				// still queued.
				if (_adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Online)
				{
					var winningTeam = _adventureFacade.Teams.Get(winningCommander.TeamId);
					var losingTeam = _adventureFacade.Teams.Get(losingCommander.TeamId);

					if (!winningTeam.IsAlive || !losingTeam.IsAlive)
					{
						canApplyBattleState = false;
						
						Debug.LogWarning("This is an online specific edge case. The losing player disconnected on the last battle, the remaining player pressed Kill before battle ended. And now there are no troops to finalize with. Skipping finalization to fix it.");
					}
				}
				
				if (canApplyBattleState)
				{
					// Battle commanders are matched to adventure commanders by Id, and a missing
					// one throws before anything is finalized.
					var winningCommanderReference = _adventureFacade.Commanders.Get(winningCommander.Id);
					
					if (winningCommanderReference == null)
					{
						throw new NullReferenceException("Unable to locate the winning adventure commander");
					}
					
					var losingCommanderReference = _adventureFacade.Commanders.Get(losingCommander.Id);
					
					if (losingCommanderReference == null)
					{
						throw new NullReferenceException("Unable to locate the losing adventure commander");
					}

					// Troop results are built here, while the battle facade still holds the
					// troops.
					_battleFinalizer.FinalizeBattle(this, _battleFacade.Commanders.Attacker, winningCommanderReference, losingCommanderReference, GetTroopResults(),
						_battleFacade.Teams.AttackerPostBattleActions);
				}

				// AutoBattle teams are switched to AiMode.Off in the battle realm; other teams'
				// modes are left unchanged.
				foreach (var team in _battleFacade.Teams.All)
				{
					if (team.AiMode == AiMode.AutoBattle)
					{
						Add(new SetAiModeCommand.Request(team.Id, AiMode.Off, AiDifficulty.Worthy, SetAiModeCommand.Realm.Battle));
					}
				}
				
				Add(new Response(_battleFacade.Teams.AttackingTeam.Id, _battleFacade.Teams.DefendingTeam.Id, 
				                 winningCommander.Id, losingCommander.Id, _battleFacade.IsQuickBattle), ResponseProcessType.LocalAndRemote);

				// Quickbars are synced only for commanders whose team still has living troops and
				// whose wielder usage counts as playable.
				foreach (var participant in _battleFacade.Commanders.All)
				{
					var participantUsageType = _wielderLookup.Get(participant.Reference).Usage;

					if (!IsTeamDead(participant.TeamId) && participantUsageType.IsPlayable())
					{
						Add(new UpdateAdventureSpellQuickbarCommand.Request(participant.Id, participant.SpellbookQuickbar));
					}
				}

				// Grown one entry at a time with Array.Resize. Example: two teams flagged as in
				// battle give a two-entry array of MarkTeamAsNotInBattle mappings; with none
				// flagged, an empty array is still sent.
				var teamUpdateRoundData = new UpdateRoundDataMapping[0];

				foreach (var team in _adventureFacade.Teams.All)
				{
					if (_adventureFacade.Teams.GetTurnData(team.Id).IsCurrentlyInBattle)
					{
						Array.Resize(ref teamUpdateRoundData, teamUpdateRoundData.Length + 1);

						var teamUpdateRoundDatum = new UpdateRoundDataMapping();
						teamUpdateRoundDatum.TeamId = team.Id;
						teamUpdateRoundDatum.RoundDataAction = UpdateRoundDataAction.MarkTeamAsNotInBattle;

						teamUpdateRoundData[teamUpdateRoundData.Length - 1] = teamUpdateRoundDatum;
					}
				}
				
				Add(new UpdateRoundDataCommand.Request(teamUpdateRoundData, false));
				// The pact is ended in both directions, with the attacker recorded as DidAttack
				// and the defender as WasAttacked.
				Add(new SetNonAggressionPactStatusCommand.Request(_battleFacade.Teams.AttackingTeam.Id, _battleFacade.Teams.DefendingTeam.Id, false, SetNonAggressionPactStatusCommand.Reason.DidAttack));
				Add(new SetNonAggressionPactStatusCommand.Request(_battleFacade.Teams.DefendingTeam.Id, _battleFacade.Teams.AttackingTeam.Id, false, SetNonAggressionPactStatusCommand.Reason.WasAttacked));
				
				// Comes last, after every step that reads commanders, teams and troops from the
				// battle facade.
				_battleFacade.Clear();
			}

			private bool IsTeamDead(int teamId) => _battleFacade.Troops.AliveTroopsForTeam(teamId) == 0;

			/// <summary>
			/// Builds one result for each battle troop that came from an adventure troop; troops
			/// whose ParentTroopId is -1 exist only in the battle and are skipped. Example: an
			/// adventure troop of 20 that ends the battle at 12 gives newSize 12 and originalSize
			/// 20.
			/// </summary>
			private BattleFinalizerTroopResult[] GetTroopResults()
			{
				var results = new BattleFinalizerTroopResult[0];

				foreach (var troop in _battleFacade.Troops.All)
				{
					// if the troop was in the adventure
					if (troop.ParentTroopId != -1)
					{
						var troopResult = new BattleFinalizerTroopResult();
						troopResult.id = troop.ParentTroopId;
						troopResult.teamId = troop.TeamId;
						troopResult.newSize = troop.Stats.Size;
						// The original size is read from the adventure troop, so an adventure
						// troop must exist under that parent id.
						troopResult.originalSize = _adventureFacade.Troops.Get(troop.ParentTroopId).Stats.Size;

						Array.Resize(ref results, results.Length + 1);
						results[results.Length - 1] = troopResult;
					}
				}

				return results;
			}

			#endregion
		}

		#endregion

		#endregion

		#region Client

		#region Response

		[Serializable]
		public class Response : ICommandResponse
		{
			public int AttackerTeamId;
			public int DefenderTeamId;
			
			public int WinningCommanderId;
			public int LosingCommanderId;

			/// <summary>
			/// Copied from the battle facade's IsQuickBattle before the facade is cleared.
			/// </summary>
			public bool QuickBattle;

			public Response(int attackerTeamId, int defenderTeamId, int winningCommanderId, int losingCommanderId, bool quickBattle)
			{
				AttackerTeamId = attackerTeamId;
				DefenderTeamId = defenderTeamId;
				
				WinningCommanderId = winningCommanderId;
				LosingCommanderId = losingCommanderId;

				QuickBattle = quickBattle;
			}
		}

		#endregion

		#region Response Executor

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			#region Dependencies

			[Inject] private ICommonBattleFacade _battleFacade;

			#endregion

			#region Members

			protected override void Execute(Response response, ExecutorInfo info)
			{
				_battleFacade.IsBattleActive = false;
				
				// This is the flag the validator checks to reject a repeat finalization.
				_battleFacade.IsBattleFinalized = true;
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
