/*
 * Records per-round team statistics and answers aggregate questions over them. TeamStatisticsState
 * keeps a list of round records; GetRoundData finds or creates the record for a round, and the
 * aggregate getters sum or take the maximum of one field over all rounds, returning 0 or
 * GamePhase.None when nothing is recorded. The extension methods turn battle totals into rounded
 * percentages. The purchase and equip structs define their own equality, each comparing a chosen
 * subset of fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common
{
	public static class TeamStatisticsStateExtensions
	{
		/// <summary>
		/// Example: 3 wins out of 7 battles gives 0.4286, rounded to 43; with no battles the ratio
		/// is forced to 0 instead of dividing by zero.
		/// </summary>
		public static int GetBattleWinPercent(this ITeamStatisticsState state)
		{
			int total = state.GetTotalNumberOfBattles();
			int won = state.GetTotalNumberOfBattlesWon();
			float percent = total == 0 ? 0 : (float)won / total;
			return Mathf.RoundToInt(percent * 100);
		}

		/// <summary>
		/// Same scheme for quick battles over all battles: 2 quick out of 8 gives 25.
		/// </summary>
		public static int GetQuickBattlePercent(this ITeamStatisticsState state)
		{
			int total = state.GetTotalNumberOfBattles();
			int quick = state.GetTotalNumberOfQuickBattles();
			float percent = total == 0 ? 0 : (float)quick / total;
			return Mathf.RoundToInt(percent * 100);
		}
	}
	
	[Serializable]
	public class TeamStatisticsState : ITeamStatisticsState
	{
		/// <summary>
		/// Returns a new array on each call, so adding to or removing from it leaves the stored
		/// list unchanged, but the round records inside are the same objects.
		/// </summary>
		public TeamStatisticsRoundState[] All { get { return _roundStatistics.ToArray(); } } 

		/// <summary>
		/// Creates and stores an empty record the first time a round is requested, so even a plain
		/// lookup adds that round and can raise GetLastRound.
		/// </summary>
		public TeamStatisticsRoundState GetRoundData(int roundNumber)
		{
			// Linear search; if the public list holds two records for one round, the first is
			// used.
			var roundStats = _roundStatistics.FirstOrDefault(x => x.Round == roundNumber);

			if (roundStats == null)
			{
				roundStats = new TeamStatisticsRoundState { Round = roundNumber };
				_roundStatistics.Add(roundStats);
			}

			// Fix for older save games that consider this data null...
			roundStats.TroopPurchases ??= new List<TroopReference>();
			roundStats.TroopUpgrades ??= new List<TroopReference>();
			roundStats.WielderPurchases ??= new List<WielderPurchase>();
			roundStats.WielderSkillGains ??= new List<WielderSkillGain>();
			roundStats.ResearchPurchases ??= new List<ResearchTypes>();
			roundStats.WallPurchases ??= new List<byte>();
			roundStats.BuildingPurchases ??= new List<BuildingPurchase>();
			roundStats.ArtifactsEquipped ??= new List<ArtifactEquipped>();
			return roundStats;
		}

		/// <summary>
		/// True if any round holds a random event result whose reference matches.
		/// </summary>
		public bool DidRandomEventOccur(RandomEventReference eventReference)
		{
			return _roundStatistics.Any(round => 
				round.RandomEvents.Any(randomEvent => randomEvent.EventReference == eventReference));
		}

		public int GetTotalNumberOfBattlesLost()
		{
			// The Any guard makes an empty history return 0; Sum would already give 0, but the
			// Max-based getters below rely on the same guard because Max throws on an empty
			// sequence.
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Sum(x => x.LostBattles);
		}

		public int GetTotalNumberOfBattlesWon()
		{
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Sum(x => x.WonBattles);
		}

		/// <summary>
		/// Total is lost plus won, so it scans the round list twice.
		/// </summary>
		public int GetTotalNumberOfBattles() => GetTotalNumberOfBattlesLost() + GetTotalNumberOfBattlesWon();

		public int GetTotalNumberOfQuickBattles()
		{
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Sum(x => x.QuickBattles);
		}

		public int GetHighestArmyValue()
		{
			if (!_roundStatistics.Any())
				return 0;

			// Highest single-round army value, not a sum over rounds.
			return _roundStatistics.Max(x => x.ArmyValue);
		}

		public int GetTotalNumberOfRandomEvents()
		{
			if (!_roundStatistics.Any())
				return 0;

			// Counts every stored random event result across all rounds.
			return _roundStatistics.Sum(x => x.RandomEvents.Count);
		}

		public int GetMaxResourceIncome(ResourceType type)
		{
			if (!_roundStatistics.Any())
				return 0;

			// Rounds whose income lacks the type contribute 0 to the maximum through GetIncome.
			return _roundStatistics.Max(x => x.GetIncome(type));
		}

		public int GetMaxUnspentResources(ResourceType type)
		{
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Max(x => x.GetUnspentResources(type));
		}

		/// <summary>
		/// (-1, -1) is the value held until a battle location is stored.
		/// </summary>
		[SerializeField] private Vector2Int _lastBattleLocation = new Vector2Int(-1, -1);
		public Vector2Int LastBattleLocation
		{
			get => _lastBattleLocation;
			set => _lastBattleLocation = value;
		}

		[SerializeField] private string _lastBattleEncounterName = String.Empty;
		public string LastBattleEncounterName
		{
			get => _lastBattleEncounterName;
			set => _lastBattleEncounterName = value;
		}
		
		public int GetMaxAliveWielders()
		{
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Max(x => x.AliveWielderCount);
		}

		public int GetMaxTownsOrSettlement()
		{
			if (!_roundStatistics.Any())
				return 0;

			return _roundStatistics.Max(x => x.TownOrSettlementCount);
		}

		public GamePhase GetHighestGamePhase()
		{
			if (!_roundStatistics.Any())
				return GamePhase.None;
			
			// Max over the enum compares underlying values, so the phase with the largest numeric
			// value wins.
			return _roundStatistics.Max(x => x.GamePhase);
		}

		public int GetWielderMaxLevel()
		{
			if (!_roundStatistics.Any())
				return 0;
			
			return _roundStatistics.Max(x => x.WielderMaxLevel);
		}

		public int GetLastRound()
		{
			if (!_roundStatistics.Any())
				return 0;
			
			// Largest round number present, not the number of records; records for rounds 1 and 5
			// give 5.
			return _roundStatistics.Max(x => x.Round);
		}

		[SerializeField] private int _beaconTeleportCount;
		public int BeaconTeleportCount
		{
			get => _beaconTeleportCount;
			set => _beaconTeleportCount = value;
		}

		/// <summary>
		/// Public field read by every getter above; outside code can change it directly, bypassing
		/// GetRoundData.
		/// </summary>
		public List<TeamStatisticsRoundState> _roundStatistics = new List<TeamStatisticsRoundState>();
	}

	/// <summary>
	/// A single round's counters and logs, written by callers and read by the aggregate getters of
	/// TeamStatisticsState.
	/// </summary>
	[Serializable]
	public class TeamStatisticsRoundState
	{
		public int Round;

		public int ArmyValue;
		public int LostBattles;
		public int WonBattles;
		public int QuickBattles;
		public GamePhase GamePhase;
		public int AliveWielderCount;
		public int TownOrSettlementCount;

		public int SecondsPassedAtStartOfTurn;
		public int SecondsPassedAtEndOfTurn;

		public int WielderMaxLevel;
		
		public List<Resource> Income = new List<Resource>();
		public List<Resource> UnspentResources = new List<Resource>();

		public int GetIncome(ResourceType type) => GetResource(Income, type);

		public int GetUnspentResources(ResourceType type) => GetResource(UnspentResources, type);

		/// <summary>
		/// Returns the first matching entry's amount, or 0 when the type is absent; if a type
		/// appears twice, only the first amount counts.
		/// </summary>
		private static int GetResource(IReadOnlyList<Resource> list, ResourceType type)
		{
			for (int index = 0; index < list.Count; index++)
				if (list[index].Type == type)
					return list[index].Amount;

			return 0;
		}

		public List<RandomEventResult> RandomEvents = new List<RandomEventResult>();
		public List<TroopReference> TroopPurchases = new List<TroopReference>();
		public List<TroopReference> TroopUpgrades = new List<TroopReference>();
		public List<WielderPurchase> WielderPurchases = new List<WielderPurchase>();
		public List<WielderSkillGain> WielderSkillGains = new List<WielderSkillGain>();
		public List<ResearchTypes> ResearchPurchases = new List<ResearchTypes>();
		public List<byte> WallPurchases = new List<byte>();
		public List<BuildingPurchase> BuildingPurchases = new List<BuildingPurchase>();
		public List<ArtifactEquipped> ArtifactsEquipped = new List<ArtifactEquipped>();

		/// <summary>
		/// Turn duration in seconds; e.g. start 120 and end 185 give 65.
		/// </summary>
		public int SecondsPassed => SecondsPassedAtEndOfTurn - SecondsPassedAtStartOfTurn;
	}

	[Serializable]
	public struct BuildingPurchase
	{
		public int TeamId;
		public AdventureMapEntities Type;
		public int Level;

		public BuildingPurchase(int teamId, AdventureMapEntities type, int level)
		{
			TeamId = teamId;
			Type = type;
			Level = level;
		}

		/// <summary>
		/// TeamId is not compared, so the same building type and level bought by two teams compare
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is BuildingPurchase))
				return false;

			BuildingPurchase other = (BuildingPurchase)obj;
			return Type == other.Type && Level == other.Level;
		}

		public override int GetHashCode()
		{
			// Hashes only the two fields Equals compares, so equal purchases hash alike.
			return Type.GetHashCode() ^ Level.GetHashCode();
		}
	}

	[Serializable]
	public struct WielderPurchase
	{
		public CommanderReference Commander;
		public int CommanderBirthNumber;

		public WielderPurchase(CommanderReference commander, int commanderBirthNumber)
		{
			Commander = commander;
			CommanderBirthNumber = commanderBirthNumber;
		}
		
		public override bool Equals(object obj)
		{
			if (!(obj is WielderPurchase))
				return false;

			WielderPurchase other = (WielderPurchase)obj;
			// Equality uses the commander's name and birth number only.
			return Commander.Name == other.Commander.Name && CommanderBirthNumber == other.CommanderBirthNumber;
		}

		public override int GetHashCode()
		{
			return Commander.Name.GetHashCode() ^ CommanderBirthNumber.GetHashCode();
		}
	}

	[Serializable]
	public struct WielderSkillGain
	{
		public CommanderReference Commander;
		public int CommanderLevel;
		public int CommanderBirthNumber;
		public SkillReference Skill;

		public WielderSkillGain(CommanderReference commander, int commanderLevel, int commanderBirthNumber, SkillReference skill)
		{
			Commander = commander;
			CommanderLevel = commanderLevel;
			CommanderBirthNumber = commanderBirthNumber;
			Skill = skill;
		}
		
		public override bool Equals(object obj)
		{
			if (!(obj is WielderSkillGain))
				return false;

			WielderSkillGain other = (WielderSkillGain)obj;
			// Compares the commander with its == operator and the skill by its Skill and Level
			// fields.
			return Commander == other.Commander && 
			       CommanderLevel == other.CommanderLevel && 
			       CommanderBirthNumber == other.CommanderBirthNumber && 
			       Skill.Skill == other.Skill.Skill && 
			       Skill.Level == other.Skill.Level;
		}

		public override int GetHashCode()
		{
			return Commander.GetHashCode() ^ CommanderLevel.GetHashCode() ^ CommanderBirthNumber.GetHashCode() ^ Skill.GetHashCode();
		}
	}

	[Serializable]
	public struct ArtifactEquipped
	{
		public CommanderReference Commander;
		public ArtifactReference Artifact;

		public ArtifactEquipped(CommanderReference commander, ArtifactReference artifact)
		{
			Commander = commander;
			Artifact = artifact;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ArtifactEquipped))
				return false;

			ArtifactEquipped other = (ArtifactEquipped)obj;
			// The artifact matches on its type and equipped slot only.
			return Commander == other.Commander &&
			       Artifact.type == other.Artifact.type && 
			       Artifact.equippedInSlot == other.Artifact.equippedInSlot;
		}

		public override int GetHashCode()
		{
			return Commander.GetHashCode() ^ Artifact.GetHashCode();
		}
	}
}
