/*
 * Only on BattleTownSiege_Walls maps, completes when a teleport during the attacking team's turn
 * moves a tracked team's troop from outside the town defence area into it. The area is built once,
 * on the first command received on such a map. In each row it covers the first tower, wall or
 * gate-side decoration, or town wall gate entity, found scanning from x = 0, plus every tile to
 * its right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common
{
	public class TrojanHorseAchievementTracker : AbstractAchievementTracker
	{
		/// <summary>
		/// These decoration codes, together with the TownWallGate entity category, mark where a
		/// row's defensive line begins.
		/// </summary>
		private const byte TowerDecoration = 6;
		private const byte WallDecoration = 7;
		private const byte GateSideDecoration = 11;
		private IClientBattleFacade _battleFacade;
		
		/// <summary>
		/// This set stays null until first needed, and Reset does not clear it once it is built.
		/// </summary>
		private ISet<Vector2Int> _townDefencePositions;

		public TrojanHorseAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
			AchievementName achievementName)
			: base(achievementManager, achievementName)
		{
			this._battleFacade = battleFacade;
		}

		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			if (_battleFacade.Level.MapType != LevelType.BattleTownSiege_Walls)
				return;

			if (_townDefencePositions == null)
			{
				BuildTownDefensePositions();
			}

			if (_battleFacade.Teams.Current == _battleFacade.Teams.AttackingTeam)
			{
				var teleportResponse = response as TeleportBattleTroopCommand.Response;
				if (teleportResponse != null)
				{
					foreach (var teleportInfo in teleportResponse.Entries)
					{
						var troop = _battleFacade.Troops.Get(teleportInfo.Id);
						if (troop == null)
							continue;
						if (!BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, troop.TeamId))
							continue;
						// A troop that is already inside the area does not count. For example, if
						// row 5 has a wall at x = 7, a teleport from (2,5) to (9,5) completes.
						if (_townDefencePositions.Contains(teleportInfo.OldPosition))
							continue;
						if (_townDefencePositions.Contains(teleportInfo.NewPosition))
						{
							Complete();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		///     We can cache this if necessary, but building on demand is currently very fast.
		/// </summary>
		private void BuildTownDefensePositions()
		{
			_townDefencePositions = new HashSet<Vector2Int>();

			var width = _battleFacade.Level.Width;
			for (var y = 0; y < _battleFacade.Level.Height; ++y)
			{
				for (var x = 0; x < width; ++x)
				{
					var coordinate = new Vector2Int(x, y);
					var decoration = _battleFacade.Level.GetDecoration(coordinate);
					// Only the first matching tile in a row matters. A row with no match adds no
					// positions.
					if (decoration == TowerDecoration 
						|| decoration == WallDecoration 
						|| decoration == GateSideDecoration
						|| _battleFacade.MapEntities.GetAt(_battleFacade.Teams.AttackingTeam.Id, coordinate)?.Category == MapEntityCategory.TownWallGate)
					{
						// Rest of tiles in row are defender start positions
						for (var innerX = x; innerX < width; ++innerX)
						{
							// The matching tile itself is included in the area.
							_townDefencePositions.Add(new Vector2Int(innerX, y));
						}

						break;
					}
				}
			}
		}
	}
}
