/*
 * Server side of a hostile entity. Initialize spawns at once when auto-spawn is set, and Spawn can
 * also be called directly. Spawning requests destruction of this map entity, then requests a
 * CreateHostileCommand at its position built from the editor data. Interaction and trigger results
 * are ignored here.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerIsHostileComponent : CommonIsHostileComponent, IServerMapEntityComponent
	{
		[Inject] private IServerCommandProcessor _commandProcessor;
		[Inject] private IServerAdventureFacade _adventureFacade;

		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
		}

		public override void Initialize()
		{
			if (OverridableData.AutoSpawn)
				Spawn();
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}

		public override void Spawn()
		{
			_commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None));

			// All nine slots are sent, including any with zero size. No filtering happens here,
			// unlike the guarded component.
			TroopReference[] troops =
			{
				OverridableData.Troop1,
				OverridableData.Troop2,
				OverridableData.Troop3,
				OverridableData.Troop4,
				OverridableData.Troop5,
				OverridableData.Troop6,
				OverridableData.Troop7,
				OverridableData.Troop8,
				OverridableData.Troop9
			};

			// Unlike the overridable data's Create, which writes states directly, this goes
			// through the command processor. The team lists are turned into concrete lists of team
			// state ids.
			_commandProcessor.ProcessServerRequest(new CreateHostileCommand.Request
			{
				MapEditorIdentifier = OverridableData.Identifier,
				EncounterName = OverridableData.EncounterName,
				Commander = OverridableData.Commander,
				Troops = troops,
				Position = Entity.Position,
				BattleMapName = OverridableData.BattleMapName,
				BattleSurrounding = OverridableData.BattleSurrounding,
				TriggerData = new List<CommanderTriggerData>
				{
					OverridableData.AreaTrigger,
					OverridableData.PreBattleTrigger,
					OverridableData.PostBattleTrigger,
					OverridableData.PostDeathTrigger
				},
				ArtworkDirection = OverridableData.ArtworkDirection,
				AlwaysFightTeams = OverridableData.AlwaysFightTeams.Select(sti => _adventureFacade.Teams.GetTeamStateId(sti)).ToList(),
				AlwaysJoinTeams = OverridableData.AlwaysJoinTeams.Select(sti => _adventureFacade.Teams.GetTeamStateId(sti)).ToList(),
				DisablesWithdraw = OverridableData.DisableWithdraw
			});
		}
	}
}
