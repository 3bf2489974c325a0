/*
 * Turns a server-issued encounter into an ordinary commander battle. The validator admits only
 * server-created requests while no battle is running. The builder then picks a battle map and
 * creates a hidden neutral commander holding the listed troops at the army position. It broadcasts
 * that commander's spawn, then an AttackCommanderCommand response pitting the given commander
 * against it.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	///     Command for 'attacking' fake troops on the map - which is used to follow the path of a fake commander
	/// </summary>
	public class AttackFakeTroopsCommand : ICommandContainer
	{
		/// <summary>
		/// Carries everything needed to build the defending army, because the defending commander
		/// is only created later in the builder.
		/// </summary>
		public class Request : ICommandRequest
		{
			public string EncounterName;
			public int MapEntityId;
			public int CommanderId;
			public TroopReference[] Troops;
			public FactionTypes DefendingFaction;
			public Vector2Int ArmyPosition;
			public string BattleMapName;
			public BattleSurroundingReference BattleSurrounding;
			/// <summary>
			/// Passed through unchanged into the AttackCommanderCommand response built below.
			/// </summary>
			public PostBattleAction[] AttackerPostBattleActions;

			public Request(string encounterName, int mapEntityId, int commanderId, TroopReference[] troops, FactionTypes defendingFaction, Vector2Int armyPosition, string battleMapName, BattleSurroundingReference battleSurrounding, PostBattleAction[] attackerPostBattleActions)
			{
				EncounterName = encounterName;
				MapEntityId = mapEntityId;
				CommanderId = commanderId;
				Troops = troops;
				DefendingFaction = defendingFaction;
				ArmyPosition = armyPosition;
				BattleMapName = battleMapName;
				BattleSurrounding = battleSurrounding;
				AttackerPostBattleActions = attackerPostBattleActions;
			}
		}

		#region Validator
		/// <summary>
		///     Validator for this command.
		/// </summary>
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] ICommonAdventureFacade _facade;

			/// <summary>
			///     Validation logic for this command.
			/// </summary>
			/// <param name="request">Command request to validate.</param>
			/// <param name="clientID">Requesting client's ID.</param>
			/// <param name="info">Additional information passed alongside the request.</param>
			/// <returns>Validation was succesful or not.</returns>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Client requests always fail, so only server code can stage these battles. An
				// occupied battlefield also fails, matching the first check of
				// AttackCommanderCommand.
				return new ValidationResult(info.isServerCreatedRequest && !_facade.Teams.IsBattlefieldOccupied());
			}
		}
		#endregion

		#region ResponseBuilder
		/// <summary>
		///     For each request, we create the appropriate response(s) detailing what should be done on the server and each
		///     client.
		/// </summary>
		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject] IInternalLevelSerializer _levelSerializer;
			[Inject] IServerAdventureFacade _facade;
			[Inject] IWielderLookup _wielderLookup;
			[Inject] private Client.Settings.IClientSettings _clientSettings;

			protected override void Build(Request request, int clientID)
			{
				MapFormat map;
				// A named map is used only if the name is non-empty and exists as a battle level.
				// Otherwise, including for an unknown name, a random battle map is loaded.
				if (!string.IsNullOrEmpty(request.BattleMapName) && _levelSerializer.Exists(LevelType.Battle, request.BattleMapName))
				{
					map = _levelSerializer.Load(LevelType.Battle, request.BattleMapName, true);
				}
				else
				{
					// The random map is chosen around the army position, using the instance random
					// seed.
					map = _levelSerializer.LoadRandomBattleMapAt(_clientSettings.Debug.ContentProfile, _facade.Level, request.ArmyPosition, _facade.InstanceRandomSeed);
				}

				// Collected before the defender is created, so only the attacker's existing troops
				// are included.
				int[] attackingTroopIds = _facade.GetAllBattlingTroopsForCommander(request.CommanderId).Select(x => x.Id).ToArray();

				// First throws if no team is neutral. The new defender and every troop created for
				// it belong to that team.
				ITeamState neutralTeam = _facade.Teams.All.First(x => x.GetIsNeutral());
				ICommanderDefinition orcDefinition = _wielderLookup.Get(new(NeutralCommanderTypes.Orc));

				// The defender always uses the Orc neutral definition, whatever DefendingFaction
				// is; the faction only feeds TeamFactionIndex below. ParentMapEntityId links the
				// commander back to the map entity.
				ICommanderState defendingCommander = _facade.Commanders.Create(neutralTeam.Id, new(orcDefinition));
				defendingCommander.EncounterName = request.EncounterName;
				defendingCommander.Position = request.ArmyPosition;
				defendingCommander.InternalState = CommanderInternalState.Hidden;
				defendingCommander.BattleSurrounding = request.BattleSurrounding;
				defendingCommander.DefinitionFactionIndex = orcDefinition.FactionIndex;
				// Shifts the faction value down by one and clamps at zero. For example, 3 gives 2,
				// and 0 gives 0 rather than -1.
				defendingCommander.TeamFactionIndex = math.max(0, (int)request.DefendingFaction - 1);
				defendingCommander.DisablesWithdraw = true;
				defendingCommander.ParentMapEntityId = request.MapEntityId;
				List<TroopState> troops = new List<TroopState>();
				for (int i = 0; i < request.Troops.Length; i++)
				{
					TroopReference troopReference = request.Troops[i];
					// Stacks of size zero or less are skipped, as are references the troop factory
					// cannot create (logged as a warning).
					if (troopReference.Size <= 0) continue;
					ITroopState troopState = _facade.Troops.Create(troopReference);
					if (troopState == null)
					{
						Debug.LogWarning($"Was unable to create troop {troopReference.UnitIndex} for faction {troopReference.FactionIndex}");
						continue;
					}

					troops.Add(troopState as TroopState);
					troopState.SetParent(defendingCommander.Id, TroopParentType.Commander);
					troopState.TeamId = neutralTeam.Id;
					// Uses the index in request.Troops, not in the created list, so skipped
					// entries leave gaps. For example, if entry 1 is skipped, the remaining troops
					// get indices 0 and 2.
					troopState.FormationIndex = i;
				}

				// Added before the attack response, which refers to defendingCommander.Id and
				// these troop ids.
				Add(new SpawnCommanderCommand.Response
				{
					commander = (CommanderState)defendingCommander,
					troops = troops.ToArray()
				}, ResponseProcessType.OnServerAndAllClients);

				// Builds AttackCommanderCommand.Response directly, so that command's validation
				// and fight-or-flight checks are not run.
				Add(new AttackCommanderCommand.Response(request.CommanderId, defendingCommander.Id, map, attackingTroopIds, troops.Select(x => x.Id).ToArray(), request.AttackerPostBattleActions), ResponseProcessType.OnServerAndAllClients);
			}
		}
		#endregion
	}
}
