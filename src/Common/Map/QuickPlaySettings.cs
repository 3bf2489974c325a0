/*
 * Serializable quick play setup with eight player slots. Its values can be copied in place, which
 * keeps the existing Player and Cheats objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Map
{
	[Serializable]
	public class QuickPlaySettings
	{
		public Player[] Players;

		/// <summary>
		/// Each slot starts as its own team, with color and partnership index equal to its
		/// position, AI off, and a random faction and starting wielder. Names run Player1 to
		/// Player8.
		/// </summary>
		public QuickPlaySettings()
		{
			Players = new Player[8];
			for (var i = 0; i < Players.Length; i++)
			{
				Players[i] = new Player
				{
					TeamId = i,
					Name = $"Player{i + 1}",
					Color = i,
					AiMode = AiMode.Off,
					FactionIndex = new FactionReference(FactionTypes.Randomize).FactionIndex,
					StartingWielder = CommanderReference.Random,
					PartnershipIndex = i,
				};
			}
		}

		/// <summary>
		/// Copies slot by slot by array position, so other must have at least as many players.
		/// </summary>
		public void CopyFrom(QuickPlaySettings other)
		{
			for (var i = 0; i < Players.Length; i++)
			{
				Players[i].CopyFrom(other.Players[i]);
			}
		}

		/// <summary>
		/// Single throws if no player, or more than one player, has the team id.
		/// </summary>
		public Player GetPlayer(int teamId)
		{
			return Players.Single(x => x.TeamId == teamId);
		}

		[Serializable]
		public class Player
		{
			public int TeamId;
			public string Name;
			public int Color;
			public int FactionIndex;
			public CommanderReference StartingWielder;
			public AiMode AiMode;
			public int PartnershipIndex;

			public void CopyFrom(Player other)
			{
				TeamId = other.TeamId;
				Name = other.Name;
				Color = other.Color;
				FactionIndex = other.FactionIndex;
				StartingWielder = other.StartingWielder;
				PartnershipIndex = other.PartnershipIndex;
				AiMode = other.AiMode;
				Cheats.CopyFrom(other.Cheats);
				// An AiMode value that is not a declared member, such as 3, is reset to Off.
				if(!Enum.IsDefined(typeof(AiMode), AiMode))
					AiMode = AiMode.Off;
			}

			public Cheats Cheats = new Cheats();
		}
		
		[Serializable]
		public class Cheats
		{
			public bool TonsOfCash;
			public bool DoomStack;

			public bool Any()
			{
				return TonsOfCash || DoomStack;
			}
			
			public void CopyFrom(Cheats other)
			{
				TonsOfCash = other.TonsOfCash;
				DoomStack = other.DoomStack;
			}
		}

		/// <summary>
		/// GetDifficulty casts these numbers straight to Ai.AiDifficulty, so changing a value
		/// changes the difficulty it maps to.
		/// </summary>
		public enum AiMode
		{
			Off = 0,
			Simple = 1,
			Fair = 5,
			Risky = 10,
			Worthy = 20,
			Challenging = 35,
			Overwhelming = 50,
			Deadly = 60,
		}

		/// <summary>
		/// Colors in slot order, with duplicates kept.
		/// </summary>
		public List<int> GetAllUserColors()
		{
			return Players.Select(t => t.Color).ToList();
		}
	}
}
