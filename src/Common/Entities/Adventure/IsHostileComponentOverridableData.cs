/*
 * Per-entity hostile encounter settings edited in the level editor: commander, nine troop slots,
 * battle map, surrounding, triggers and team allegiances. When AutoSpawn is on, Create asks
 * CreateHostileCommand's response builder for a commander and troop states. It then adds them
 * straight to the server adventure facade. Attributes mark the editor fields, and the free-text
 * fields are also marked for profanity filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	[Serializable]
	public class IsHostileComponentOverridableData : IGhostComponentOverridableData
	{
		[LevelEditor("LevelEditor/Hostile/ArtworkDirection", false, (ContentProfileType)50)] 
		public ArtworkDirection ArtworkDirection;

		[LevelEditor("LevelEditor/BattleMapName", false, (ContentProfileType)100)] 
		public string BattleMapName;

		[LevelEditor("LevelEditor/Hostile/Surrounding", true, (ContentProfileType)50)]
		public BattleSurroundingReference BattleSurrounding;

		[LevelEditor("LevelEditor/IsHostileComponentOverridableData/Commander", true, (ContentProfileType)50)]
		public CommanderReference Commander;

		/// <summary>
		/// Slots are labelled by their number in the editor. Neutral factions may be chosen here,
		/// but random factions and troops may not.
		/// </summary>
		[LevelEditor("1", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop1;
		[LevelEditor("2", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop2;
		[LevelEditor("3", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop3;
		[LevelEditor("4", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop4;
		[LevelEditor("5", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop5;
		[LevelEditor("6", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop6;
		[LevelEditor("7", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop7;
		[LevelEditor("8", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop8;
		[LevelEditor("9", false, (ContentProfileType)50)]
		[FactionReference(ShowNeutral = true, ShowRandom = false)]
		[TroopReference(ShowRandom = false)]
		public TroopReference Troop9;

		[LevelEditor("LevelEditor/Hostile/DisablesWithdraw", false, (ContentProfileType)50)]
		public bool DisableWithdraw;
		
		/// <summary>
		/// Tied to AutoSpawn, the same flag that gates Create.
		/// </summary>
		public bool DestroyInstantly => AutoSpawn;

		/// <summary>
		/// Does nothing unless AutoSpawn is set. Otherwise it creates the hostile at the given
		/// position inside the server state.
		/// </summary>
		public void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat)
		{
			if (!AutoSpawn)
				return;

			IServerAdventureFacade facade = serverContext.GetInstance<IServerAdventureFacade>();

			// All nine slots are passed as they are, empty ones included. Triggers go in the order
			// area, pre-battle, post-battle, post-death. Editor team infos are mapped to team
			// state ids through the facade.
			var result = CreateHostileCommand.ResponseBuilder.CreateHostileResponse(facade, 
				EncounterName, 
				BattleSurrounding, 
				Commander, 
				new [] {Troop1, Troop2, Troop3, Troop4, Troop5, Troop6, Troop7, Troop8, Troop9},
				position, 
				BattleMapName, 
				BattleMusic, 
				new List<CommanderTriggerData>() { AreaTrigger, PreBattleTrigger, PostBattleTrigger, PostDeathTrigger }, 
				ArtworkDirection, 
				AlwaysFightTeams.Select(sti => facade.Teams.GetTeamStateId(sti)), 
				AlwaysJoinTeams.Select(sti => facade.Teams.GetTeamStateId(sti)),
				DisableWithdraw, 
				Identifier);

			// A null response means no hostile is created and nothing is added to the state.
			if (result == null)
				return;

			facade.Commanders.Add(result.commander);
			foreach (var troopState in result.troops)
			{
				facade.Troops.Add(troopState);
			}
		}

		/// <summary>
		/// Defaults to on, so placed hostiles spawn unless this is turned off in the editor.
		/// </summary>
		[LevelEditor("LevelEditor/Hostile/AutoSpawn", false, (ContentProfileType)50)]
		public bool AutoSpawn = true;
		
		/// <summary>
		/// Passed along as the map editor identifier of the created hostile.
		/// </summary>
		[LevelEditor("LevelEditor/Identifier", false, (ContentProfileType)50)]
		public string Identifier = "";
		
		[LevelEditor("LevelEditor/Hostile/EncounterName", false, (ContentProfileType)50)]
		[ProfanityFiltered]
		public string EncounterName = "";

		[LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/BattleMusic", false, (ContentProfileType)50)]
		public BattleMusic BattleMusic = new BattleMusic();
		
		/// <summary>
		/// Both team lists hold editor team infos, which are converted to team state ids only when
		/// the hostile is created.
		/// </summary>
		[LevelEditor("LevelEditor/Hostile/AlwaysFightTeams", false, (ContentProfileType)50)]
		public List<StartingTeamInfo> AlwaysFightTeams = new List<StartingTeamInfo>();
		
		[LevelEditor("LevelEditor/Hostile/AlwaysJoinTeams", false, (ContentProfileType)50)]
		public List<StartingTeamInfo> AlwaysJoinTeams = new List<StartingTeamInfo>();

		/// <summary>
		/// Each trigger starts with its type preset. Create and the server Spawn pass all four
		/// together in one list.
		/// </summary>
		[LevelEditor("LevelEditor/PreBattleTrigger", false, (ContentProfileType)50)]
		[ProfanityFiltered]
		public CommanderTriggerData PreBattleTrigger = new CommanderTriggerData
		{
			Type = CommanderTriggerType.PreBattle
		};
		[LevelEditor("LevelEditor/OnDefeatedTrigger", false, (ContentProfileType)50)]
		[ProfanityFiltered]
		public CommanderTriggerData PostBattleTrigger = new CommanderTriggerData
		{
			Type = CommanderTriggerType.PostBattle
		};
		[LevelEditor("LevelEditor/AreaTrigger", false, (ContentProfileType)50)]
		[ProfanityFiltered]
		public CommanderTriggerData AreaTrigger = new CommanderTriggerData
		{
			Type = CommanderTriggerType.Area
		};
		[LevelEditor("LevelEditor/AfterDeathTrigger", false, (ContentProfileType)50)]
		[ProfanityFiltered]
		public CommanderTriggerData PostDeathTrigger = new CommanderTriggerData
		{
			Type = CommanderTriggerType.PostDeath
		};
	}
}
