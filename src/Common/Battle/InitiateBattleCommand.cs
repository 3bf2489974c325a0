/*
 * Starts a battle by snapshotting both sides, then building the server battle state from that
 * snapshot and queuing the follow-up commands. A Request holds each side's team, commander,
 * troops, artifacts, research, placements and map-entity surrogates. It is filled from the live
 * adventure state, from two army references built through the state factory, or from battle-only
 * lobby teams. The validator admits only server-created requests validated on the server. The
 * ResponseBuilder may first mark teams as in battle, then installs the new state, chooses
 * surroundings, seeds and sorts the turn queue, and queues essence, bacteria and start commands.
 * Every receiver of the Response clears the troop dynamic map cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Battle
{
	public class InitiateBattleCommand : ICommandContainer
	{
		public class Request: ICommandRequest
		{
			public Vector2Int BattleLocation;

			public TeamState AttackingTeam;
			public CommanderState AttackingCommander;
			public TroopState[] AttackingTroops;
			public ArtifactState[] AttackingArtifacts;
			public ResearchState[] AttackingResearch;
			public BattleTroopPlacementDefinition[] AttackingPlacements;
			public MapEntitySurrogateDefinition[] AttackingMapEntities;
			public PostBattleAction[] AttackerPostBattleActions;

			public TeamState DefendingTeam;
			public CommanderState DefendingCommander;
			public TroopState[] DefendingTroops;
			public ArtifactState[] DefendingArtifacts;
			public ResearchState[] DefendingResearch;
			public MapEntitySurrogateDefinition[] DefendingMapEntities;
			public BattleTroopPlacementDefinition[] DefendingPlacements;

			public bool IsQuickBattle;
			public bool IsReplay;

			public GameMode GameMode;
			public BattleMode BattleMode;

			public MapFormat Map;

			/// <summary>
			/// Builds an adventure battle from two existing commander ids, reading all other data
			/// about each side from the facade. The defender's position becomes the battle
			/// location. Only the attacker receives post-battle actions. IsReplay is taken from the
			/// caller here, while the other constructors leave it at its default of false.
			/// </summary>
			public Request(IServerAdventureFacade adventureFacade, int attackingCommanderId, int defendingCommanderId, bool isQuickBattle, bool isReplay, MapFormat map, BattleTroopPlacementDefinition[] attackingPlacements, BattleTroopPlacementDefinition[] defendingPlacements, PostBattleAction[] attackerPostBattleActions)
			{
				AttackingCommander = (CommanderState)adventureFacade.Commanders.Get(attackingCommanderId);
				AttackingTeam = (TeamState)adventureFacade.Teams.Get(AttackingCommander.TeamId);
				AttackingTroops = adventureFacade.GetAllBattlingTroopsForCommander(attackingCommanderId).Cast<TroopState>().ToArray();
				AttackingArtifacts = adventureFacade.Artifacts.GetForOwner(attackingCommanderId).Cast<ArtifactState>().ToArray();
				AttackingResearch = adventureFacade.Research.GetAllForTeam(AttackingCommander.TeamId).Cast<ResearchState>().ToArray();
				// Neutral teams carry no map entities. For any other team, only owned entities
				// with at least one bacteria are kept, and each becomes a surrogate holding its
				// own list of those bacterias.
				AttackingMapEntities = AttackingTeam.GetIsNeutral() ? Array.Empty<MapEntitySurrogateDefinition>() : adventureFacade.MapEntities.GetAllOwnedEntities(AttackingCommander.TeamId).Where(x => x.Bacterias.Count > 0).Select(x => new MapEntitySurrogateDefinition { Bacterias = x.Bacterias.ToList() }).ToArray();
				AttackingPlacements = attackingPlacements;
				AttackerPostBattleActions = attackerPostBattleActions;

				DefendingCommander = (CommanderState)adventureFacade.Commanders.Get(defendingCommanderId);
				DefendingTeam = (TeamState)adventureFacade.Teams.Get(DefendingCommander.TeamId);
				DefendingTroops = adventureFacade.GetAllBattlingTroopsForCommander(defendingCommanderId).Cast<TroopState>().ToArray();
				DefendingArtifacts = adventureFacade.Artifacts.GetForOwner(defendingCommanderId).Cast<ArtifactState>().ToArray();
				DefendingResearch = adventureFacade.Research.GetAllForTeam(DefendingCommander.TeamId).Cast<ResearchState>().ToArray();
				DefendingMapEntities = DefendingTeam.GetIsNeutral() ? Array.Empty<MapEntitySurrogateDefinition>() : adventureFacade.MapEntities.GetAllOwnedEntities(DefendingCommander.TeamId).Where(x => x.Bacterias.Count > 0).Select(x => new MapEntitySurrogateDefinition { Bacterias = x.Bacterias.ToList() }).ToArray();
				DefendingPlacements = defendingPlacements;

				BattleLocation = DefendingCommander.Position;

				IsQuickBattle = isQuickBattle;
				IsReplay = isReplay;

				GameMode = GameMode.Adventure;
				BattleMode = BattleMode.Adventure;

				Map = map;
			}

			/// <summary>
			/// Builds a standalone battle from two army references. Teams, commanders and troops
			/// are created fresh through the factory, and the attacker's team is always created
			/// first. Artifacts, research, map entities and post-battle actions are all empty.
			/// </summary>
			public Request(IAdventureStateFactory adventureStateFactory, ArmyReference attackingArmy, ArmyReference defendingArmy, bool isQuickBattle, MapFormat map, BattleMode battleMode)
			{
				// The lambda captures this counter and returns its value before incrementing it,
				// so successive calls yield 0, 1, 2 and so on. The attacker's and defender's
				// creations both draw from this one shared sequence.
				int uniqueBacteriaIDCounter = 0;
				Func<int> generateUniqueIDMethod = () => uniqueBacteriaIDCounter++;


				AttackingTeam = (TeamState) adventureStateFactory.CreateTeam(0, 0, attackingArmy.Faction, "attacker");
				AttackingCommander = (CommanderState) adventureStateFactory.CreateCommander(AttackingTeam.Id, attackingArmy.Faction,
					attackingArmy.Commander, GameMode.Battle, generateUniqueIDMethod);
				AttackingTroops = CreateTroops(adventureStateFactory, attackingArmy.Troops, AttackingTeam.Id, AttackingCommander.Id, generateUniqueIDMethod).Cast<TroopState>().ToArray();
				AttackingArtifacts = Array.Empty<ArtifactState>();
				AttackingResearch = Array.Empty<ResearchState>();
				AttackingMapEntities = Array.Empty<MapEntitySurrogateDefinition>();
				AttackerPostBattleActions = Array.Empty<PostBattleAction>();
				// Each troop spawns at the spawnpoint whose id equals its formation index, which
				// CreateTroops numbered from 0.
				AttackingPlacements = AttackingTroops.Select(troop => new BattleTroopPlacementDefinition()
				{
					TroopId = troop.Id,
					SpawnpointId = troop.FormationIndex,
				}).ToArray();

				DefendingTeam = (TeamState) adventureStateFactory.CreateTeam(1, 1, defendingArmy.Faction, "defender");
				DefendingCommander = (CommanderState) adventureStateFactory.CreateCommander(DefendingTeam.Id, defendingArmy.Faction,
					defendingArmy.Commander, GameMode.Battle, generateUniqueIDMethod);
				DefendingTroops = CreateTroops(adventureStateFactory, defendingArmy.Troops, DefendingTeam.Id, DefendingCommander.Id, generateUniqueIDMethod).Cast<TroopState>().ToArray();
				DefendingArtifacts = Array.Empty<ArtifactState>();
				DefendingResearch = Array.Empty<ResearchState>();
				DefendingMapEntities = Array.Empty<MapEntitySurrogateDefinition>();
				DefendingPlacements = DefendingTroops.Select(troop => new BattleTroopPlacementDefinition()
				{
					TroopId = troop.Id,
					SpawnpointId = troop.FormationIndex,
				}).ToArray();

				BattleLocation = DefendingCommander.Position;

				IsQuickBattle = isQuickBattle;

				GameMode = GameMode.Battle;
				BattleMode = battleMode;

				Map = map;
			}

			/// <summary>
			/// Builds a battle from two battle-only lobby teams. The troops are taken as the lobby
			/// already holds them, and the shared array becomes the request's troop array. Each
			/// commander is created with the skills and stats that commanderLookup returns for its
			/// reference. The location is passed in and IsQuickBattle is forced to false. The
			/// defender's team is created with 2 as its second argument, whereas the army
			/// constructor passes 1.
			/// </summary>
			public Request(IAdventureStateFactory adventureStateFactory, IBattleOnlyCommanderLookup commanderLookup, IBattleOnlyLobbyTeamState attackingTeam, IBattleOnlyLobbyTeamState defendingTeam, MapFormat map, BattleMode battleMode, Vector2Int battleLocation)
			{
				int uniqueBacteriaIDCounter = 0;
				Func<int> generateUniqueIDMethod = () => uniqueBacteriaIDCounter++;

				AttackingTeam = (TeamState)adventureStateFactory.CreateTeam(0, 0, attackingTeam.FactionIndex, attackingTeam.Name);
				var attackerFacData = commanderLookup.Get(attackingTeam.Commander.Reference);
				AttackingCommander = (CommanderState)adventureStateFactory.CreateCommander(AttackingTeam.Id, AttackingTeam.FactionIndex,
					attackingTeam.Commander.Reference, GameMode.Battle, generateUniqueIDMethod, 0, attackerFacData.Skills.ToArray(), null, attackerFacData.Stats);
				AttackingTroops = attackingTeam.Troops;
				AttackingArtifacts = Array.Empty<ArtifactState>();
				AttackingResearch = Array.Empty<ResearchState>();
				AttackingMapEntities = Array.Empty<MapEntitySurrogateDefinition>();
				AttackerPostBattleActions = Array.Empty<PostBattleAction>();
				AttackingPlacements = AttackingTroops.Select(troop => new BattleTroopPlacementDefinition()
				{
					TroopId = troop.Id,
					SpawnpointId = troop.FormationIndex,
				}).ToArray();


				DefendingTeam = (TeamState)adventureStateFactory.CreateTeam(1, 2, defendingTeam.FactionIndex, defendingTeam.Name);
				var defenderFacData = commanderLookup.Get(defendingTeam.Commander.Reference);
				DefendingCommander = (CommanderState)adventureStateFactory.CreateCommander(DefendingTeam.Id, DefendingTeam.FactionIndex,
					defendingTeam.Commander.Reference, GameMode.Battle, generateUniqueIDMethod, 0, defenderFacData.Skills.ToArray(), null, defenderFacData.Stats);
				DefendingTroops = defendingTeam.Troops;
				DefendingArtifacts = Array.Empty<ArtifactState>();
				DefendingResearch = Array.Empty<ResearchState>();
				DefendingMapEntities = Array.Empty<MapEntitySurrogateDefinition>();
				DefendingPlacements = DefendingTroops.Select(troop => new BattleTroopPlacementDefinition()
				{
					TroopId = troop.Id,
					SpawnpointId = troop.FormationIndex,
				}).ToArray();

				BattleLocation = battleLocation;
				IsQuickBattle = false;

				GameMode = GameMode.Battle;
				BattleMode = battleMode;

				Map = map;
			}

			/// <summary>
			/// Creates one troop per reference with a positive Size and skips the rest without
			/// using up a formation slot. For sizes [5, 0, 3], two troops are created with
			/// formation indexes 0 and 1.
			/// </summary>
			private List<ITroopState> CreateTroops(IAdventureStateFactory adventureStateFactory, IEnumerable<TroopReference> references, int teamId, int parentId, Func<int> generateUniqueIDMethod)
			{
				List<ITroopState> result = new List<ITroopState>();

				int formationIndex = 0;
				foreach(TroopReference reference in references)
				{
					if (reference.Size > 0)
					{
						ITroopState troop = adventureStateFactory.CreateTroop(teamId, parentId, reference.FactionIndex, reference.UnitIndex, reference.Size, reference.UpgradeType, generateUniqueIDMethod, false);
						troop.FormationIndex = formationIndex++;
						result.Add(troop);
					}
				}

				return result;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<InitiateBattleCommand.Request>
		{
			protected override ValidationResult Validate(InitiateBattleCommand.Request request, int clientID, ValidationInfo info)
			{
				// Both flags must hold, so a request sent by a client never passes, and neither
				// does a server-created request that is being validated anywhere other than on the
				// server.
				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder: AbstractBattleCommandResponseBuilder<InitiateBattleCommand.Request>
		{
			[Inject] private IBattleStateFactory _battleStateFactory;
			[Inject] private readonly IServerBattleFacade _battleFacade;
			[Inject] private readonly IServerAdventureFacade _adventureFacade;
			[Inject] private readonly IBattleSurroundingLookup _battleSurroundingLookup;
			[Inject] private readonly IClientSettings _clientSettings;

			[Inject] private readonly ILog _log;

			[Inject] private readonly IServerTeamManager _serverTeamManager;
			[Inject] private readonly IServerCommandProcessor _commandProcessor;
			[Inject] private readonly IBacteriaLookup _bacteriaLookup;

			/// <summary>
			/// The order matters here. The state has to be installed before the queue is set up
			/// from the facade, the queue has to be sorted before Queue[0] is read, and commanders
			/// are iterated from the new state.
			/// </summary>
			protected override void BuildResponse(InitiateBattleCommand.Request request, int clientID)
			{
				// This step is best effort. If no human opponent can be set, only the reason is
				// logged and the battle still starts.
				if (HumansFightForHostilesUtility.TrySetHumanOpponent(_serverTeamManager, _adventureFacade, request.AttackingTeam, request.DefendingTeam, request.IsQuickBattle, out _, out string reason))
				{
					// When a client controls the neutral team, every other team that the same
					// client belongs to is marked as in battle. All of these marks go out in one
					// UpdateRoundDataCommand, and if there are none it carries an empty array.
					int neutralTeamId = _adventureFacade.Teams.GetNeutralTeamId;
					if (_adventureFacade.Teams.HasClient(neutralTeamId))
					{
						int clientId = _adventureFacade.Teams.GetClientForTeam(neutralTeamId);
						List<UpdateRoundDataMapping> mappingsToAdd = new List<UpdateRoundDataMapping>();

						foreach (ITeamState team in _adventureFacade.Teams.All)
						{
							if (team.Id != neutralTeamId && _adventureFacade.Teams.GetContainsClient(team.Id, clientId))
							{
								mappingsToAdd.Add(new UpdateRoundDataMapping()
								{
									TeamId = team.Id,
									RoundDataAction = UpdateRoundDataAction.MarkTeamInBattle,
								});
							}
						}

						_commandProcessor.ProcessServerRequest(new UpdateRoundDataCommand.Request(mappingsToAdd.ToArray(), true));
					}
				}
				else
				{
					_log.Info(reason);
				}


				IBattleState battleState = _battleStateFactory.Create(0,
					request.AttackingTeam, request.AttackingCommander, request.AttackingTroops, request.AttackingArtifacts, request.AttackingResearch, request.AttackingPlacements, request.AttackingMapEntities, request.AttackerPostBattleActions,
					request.DefendingTeam, request.DefendingCommander, request.DefendingTroops, request.DefendingArtifacts, request.DefendingResearch, request.DefendingPlacements, request.DefendingMapEntities,
					request.IsQuickBattle, request.IsReplay, request.GameMode, request.BattleMode, request.Map);
				//Calculate the Surrounding that should be used for Battle
				battleState.Surroundings = GetSurrounding(request);
				_battleFacade.ReplaceState(battleState, false);
				_battleFacade.Queue.SetupInitialUnsortedQueue(_battleFacade);

				// AfterAll defers the show-battle response until the other responses have been
				// processed.
				Add(new ShowBattleCommand.Response(request.BattleLocation, request.AttackingCommander.Id, request.DefendingCommander.Id), ResponseProcessType.AfterAll);
				_battleFacade.OnSetup?.SafeInvoke();

				AddBattleResponse(new InitiateBattleCommand.Response());

				// Queues one position-bacteria update for each troop in the newly installed state.
				foreach (IBattleTroopState troop in _battleFacade.Troops.All)
				{
					Add(new UpdateBattlePositionBacteriasCommand.Request(troop.Id));
				}

				// Reorders the facade's queue directly by initiative, using the round counters of
				// the new state.
				_battleFacade.Queue.SortOnInitiative(_battleFacade, _bacteriaLookup, _battleFacade.Queue.CurrentRound, _battleFacade.Queue.LastEndTurnRound);

				foreach(ICommanderState commander in _battleFacade.Commanders.All)
				{
					Add(new CommanderGenerateEssenceCommand.Request(commander.Id));

					// Cheat path: commanders whose team has AI switched off receive 99 of every
					// EssenceType, but only when the FillEssenceWallet setting is on.
					if(_battleFacade.Teams.Get(commander.TeamId).AiMode == AiMode.Off && _clientSettings.Cheats.FillEssenceWallet)
					{
						foreach(EssenceType essenceType in Enum.GetValues(typeof(EssenceType)))
						{
							Add(new AddEssenceToWalletCommand.Request(commander.Id, essenceType, 99));
						}
					}
				}

				// After sorting, Queue[0] is the first troop to act, so only that troop generates
				// essence now. This line relies on the queue holding at least one troop.
				Add(new TroopGenerateEssenceCommand.Request(_battleFacade.Queue[0].Id));

				// Quick battles also queue a start response so the battle begins without further
				// input.
				if(_battleFacade.IsQuickBattle)
				{
					Add(new StartBattleCommand.Response());
				}
			}

			/// <summary>
			/// Picks the battle surroundings. In adventure mode it asks the lookup for the
			/// defender's surrounding identifier first, then the attacker's, and if both TryGet
			/// calls fail it returns whatever the second call left in result. Other modes build
			/// Battle-type surroundings from a seed derived from the location, so the same location
			/// always yields the same seed.
			/// </summary>
			private BattleSurroundings GetSurrounding(InitiateBattleCommand.Request request)
			{
				// A faction index is converted to a terrain type by subtracting 1 and clamping at
				// 0, so indexes 0 and 1 both map to 0 and index 3 maps to 2.
				int attackTerrainType = math.max(0, request.AttackingCommander.TeamFactionIndex - 1);
				int defendTerrainType = math.max(0, request.DefendingCommander.TeamFactionIndex - 1);

				if(request.GameMode == GameMode.Adventure)
				{
					MapFormat map = _adventureFacade.Level.GetMap();
					if(_battleSurroundingLookup.TryGet(request.DefendingCommander.BattleSurrounding.identifier, map, request.BattleLocation, attackTerrainType, defendTerrainType, out BattleSurroundings result))
					{
						return result;
					}
					_battleSurroundingLookup.TryGet(request.AttackingCommander.BattleSurrounding.identifier, map, request.BattleLocation, attackTerrainType, defendTerrainType, out result);
					return result;
				}
				else
				{
					return _battleSurroundingLookup.Get(BattleSurroundingsType.Battle, GetRandomSeed(request.BattleLocation.x, request.BattleLocation.y), attackTerrainType, defendTerrainType);
				}
			}

			/// <summary>
			/// Mixes the coordinates into a seed with multiplications and xor-shifts, and the int
			/// products wrap on overflow. The final OR with 1 applies after the xor, which makes
			/// the seed odd and never zero. For (0, 0) the hash stays 0 and the seed is 1.
			/// </summary>
			private uint GetRandomSeed(int x, int y)
			{
				int hash = (x * 374761393 + y * 668265263);
				hash = (hash ^ (hash >> 13)) * 1274126177;
				return (uint) (hash ^ (hash >> 16) | 1);
			}
		}

		public class Response : ICommandResponse
		{}

		public class ResponseExecutor : AbstractCommandResponseExecutor<InitiateBattleCommand.Response>
		{
			[Inject] private readonly ICommonBattleFacade _battleFacade;

			protected override void Execute(InitiateBattleCommand.Response response, ExecutorInfo info)
			{
				// Runs on each receiver of the response, so every side drops troop map data cached
				// before the battle began.
				_battleFacade.Troops.ResetDynamicMapCache();
			}
		}
	}
}
