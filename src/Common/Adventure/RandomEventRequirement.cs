/*
 * Evaluates one configurable condition that a random event needs before it may fire, reading live
 * adventure state through the facade for a given team and recipient. CheckRequirement switches on
 * RequirementType and compares a measured quantity with Value, or checks whether a prior event
 * occurred. That quantity can be the round, battle statistics, income, resources, owned entities,
 * troops, artifacts or a game variable. Recipient-dependent checks go through private helpers.
 * These treat a commander recipient by its own army or artifacts, and a team recipient by those of
 * the commanders GetForTeam returns. The private ShouldShow predicates only decide which
 * serialized fields the level editor displays for the chosen type.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common.Adventure
{
	[Serializable]
	public class RandomEventRequirement
	{
		/// <summary>
		/// Selects the branch of CheckRequirement that runs and, through the editor predicates
		/// below, which of the following fields are shown; fields the chosen branch does not read
		/// keep their values but have no effect.
		/// </summary>
		public RandomEventRequirementType RequirementType;

		[LevelEditorShowIf(nameof(IsResourceRequirementEditor))]
		public ResourceType ResourceType;

		/// <summary>
		/// Together with UnitIndex, identifies the unit kind that the troop and troop-income checks
		/// match against.
		/// </summary>
		[LevelEditorShowIf(nameof(ShouldShowFactionIndexEditor))]
		public int FactionIndex = 0;
		
		[LevelEditorShowIf(nameof(ShouldShowUnitIndexEditor))]
		public int UnitIndex = 0;
		
		[LevelEditorShowIf(nameof(ShouldShowEntityTypeEditor))]
		public AdventureMapEntities EntityType = AdventureMapEntities.GlowingTree;
		
		[LevelEditorShowIf(nameof(ShouldShowArtifactTypeEditor))]
		public ArtifactTypes ArtifactType = ArtifactTypes.UndefinedPlaceholder;
		
		[LevelEditorShowIf(nameof(ShouldShowEventReferenceEditor))]
		public RandomEventReference EventReference = new RandomEventReference();

		[LevelEditorShowIf(nameof(ShouldShowGameVariableNameEditor))]
		public string GameVariable = "";

		[LevelEditorShowIf(nameof(ShouldShowValueEditor))]
		public int Value = 1;

		/// <summary>
		/// Returns true when the condition holds for teamId; recipient is only consulted by the
		/// artifact and recipient-troop types. Each call reads current state through facade, so the
		/// same requirement can give different answers on different rounds.
		/// </summary>
		public bool CheckRequirement(ICommonAdventureFacade facade, int teamId, IBacteriaOwner recipient)
		{
			switch (RequirementType)
			{
				case RandomEventRequirementType.GreaterThanOrEqualRound:
				{	
					// Round checks use the shared CurrentRound and ignore teamId; e.g. Value 3
					// passes from round 3 onward.
					return facade.Teams.CurrentRound >= Value;
				}

				case RandomEventRequirementType.LessThanRound:
				{
					return facade.Teams.CurrentRound < Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualBattlesWon:
				{
					return facade.Teams.Get(teamId).Statistics.GetTotalNumberOfBattlesWon() >= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualBattlesLost:
				{
					return facade.Teams.Get(teamId).Statistics.GetTotalNumberOfBattlesLost() >= Value;
				}
				
				case RandomEventRequirementType.PriorEventDidHappen:
				{
					// Looks up the team's statistics by EventReference; Value is not read here,
					// which is why its editor is hidden for these two types.
					return facade.Teams.Get(teamId).Statistics.DidRandomEventOccur(EventReference);
				}
				
				case RandomEventRequirementType.PriorEventDidNotHappen:
				{
					return !facade.Teams.Get(teamId).Statistics.DidRandomEventOccur(EventReference);
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualToResourceIncome:
				{
					// Compares per-resource income, not the stockpile; income 5 with Value 5
					// passes both this and the <= income check.
					return facade.Teams.GetIncome(teamId, ResourceType).Amount >= Value;
				}
				
				case RandomEventRequirementType.LessThanOrEqualToResourceIncome:
				{
					return facade.Teams.GetIncome(teamId, ResourceType).Amount <= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualToResourceOwned:
				{
					return facade.Teams.Get(teamId).Resources.GetResource(ResourceType).Amount >= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualEntitiesOwned:
				{
					// Count() enumerates the whole result; entity checks count by EntityType,
					// while towns and settlements below are counted by map category.
					var ownedEntities = facade.MapEntities.GetAllOwnedEntitiesOfType(teamId, (ushort)EntityType);
					return ownedEntities.Count() >= Value;
				}
				
				case RandomEventRequirementType.LessThanEntitiesOwned:
				{
					var ownedEntities = facade.MapEntities.GetAllOwnedEntitiesOfType(teamId, (ushort)EntityType);
					return ownedEntities.Count() < Value;					
				}

				case RandomEventRequirementType.RecipientOwnsArtifact:
				{
					return RecipientOwnsArtifact(facade, teamId, recipient);
				}
				
				case RandomEventRequirementType.RecipientEquippedArtifact:
				{
					return RecipientEquippedArtifact(facade, teamId, recipient);
				}
				
				case RandomEventRequirementType.RecipientOwnsGreaterThanOrEqualTroop:
				{
					return RecipientOwnsTroop(facade, teamId, recipient, true);
				}

				case RandomEventRequirementType.RecipientOwnsLessThanTroop:
				{
					return RecipientOwnsTroop(facade, teamId, recipient, false);
				}
				
				case RandomEventRequirementType.TroopIncomeGreaterThanOrEqual:
				{
					// Troop income adds base and upgraded growth of the same unit; e.g. 4 vanilla
					// plus 3 upgraded is 7, which passes against Value 5 and fails
					// TroopIncomeLessThan.
					var vanillaTroopSize = facade.Teams.GetTroopIncome(teamId, FactionIndex, UnitIndex, TroopUpgradeType.Vanilla).Size;
					var upgradedTroopSize = facade.Teams.GetTroopIncome(teamId, FactionIndex, UnitIndex, TroopUpgradeType.Upgraded).Size;
					return (vanillaTroopSize + upgradedTroopSize) >= Value;
				}
				
				case RandomEventRequirementType.TroopIncomeLessThan:
				{
					var vanillaTroopSize = facade.Teams.GetTroopIncome(teamId, FactionIndex, UnitIndex, TroopUpgradeType.Vanilla).Size;
					var upgradedTroopSize = facade.Teams.GetTroopIncome(teamId, FactionIndex, UnitIndex, TroopUpgradeType.Upgraded).Size;
					return (vanillaTroopSize + upgradedTroopSize) < Value;	
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualBattlesFought:
				{
					return facade.Teams.Get(teamId).Statistics.GetTotalNumberOfBattles() >= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualTownsOwned:
				{
					var allTowns = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town);
					return allTowns.Count() >= Value;
				}
				
				case RandomEventRequirementType.LessThanOrEqualTownsOwned:
				{
					var allTowns = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town);
					return allTowns.Count() <= Value;					
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					return allSettlements.Count() >= Value;
				}
				
				case RandomEventRequirementType.LessThanOrEqualSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					return allSettlements.Count() <= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualSmallSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					// The component is dereferenced without a null check, so every
					// Settlement-category entity must carry an ISettlementComponent for this
					// filter to work.
					return allSettlements.Count(x => x.GetComponent<ISettlementComponent>().Type == SettlementType.Small) >= Value;
				}
				
				case RandomEventRequirementType.LessThanOrEqualSmallSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					return allSettlements.Count(x => x.GetComponent<ISettlementComponent>().Type == SettlementType.Small) <= Value;					
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualLargeSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					return allSettlements.Count(x => x.GetComponent<ISettlementComponent>().Type == SettlementType.Large) >= Value;
				}
				
				case RandomEventRequirementType.LessThanOrEqualLargeSettlementsOwned:
				{
					var allSettlements = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement);
					return allSettlements.Count(x => x.GetComponent<ISettlementComponent>().Type == SettlementType.Large) <= Value;
				}
				
				case RandomEventRequirementType.GreaterThanOrEqualResourceGeneratorsOwned:
					// Counts how many generators currently yield ResourceType, not how much they
					// yield.
					return CountOwnedIncomeGenerators(facade, teamId, ResourceType) >= Value;
				
				case RandomEventRequirementType.LessThanOrEqualResourceGeneratorsOwned:
					return CountOwnedIncomeGenerators(facade, teamId, ResourceType) <= Value;
				
				case RandomEventRequirementType.GreaterThanOrEqualGameVariable:
					return facade.Teams.GetGameVariable(GameVariable, teamId).value >= Value;
				
				case RandomEventRequirementType.LessThanGameVariable:
					return facade.Teams.GetGameVariable(GameVariable, teamId).value < Value;

				default:
					// Unhandled types log an error and report false for this requirement.
					Debug.LogError($"RequirementType:{RequirementType} is not supported! This needs programming!");
					return false;
			}
		}

		/// <summary>
		/// Counts owned entities whose income generator currently yields more than zero of
		/// resourceType; e.g. three generators, two yielding some of the resource and one yielding
		/// none, give 2.
		/// </summary>
		private int CountOwnedIncomeGenerators(ICommonAdventureFacade facade, int teamId, ResourceType resourceType)
		{
			return facade.MapEntities.GetAllOwnedEntitiesWithComponent<IIncomeGeneratorComponent>(teamId).Count(x => x.GetComponent<IIncomeGeneratorComponent>().GetCurrentIncome().GetAmount(resourceType) > 0);
		}
		
		/// <summary>
		/// Sums Stats.Size over stacks matching FactionIndex and UnitIndex and compares with Value,
		/// using &gt;= when greaterOrEqual is true and &lt; otherwise. A commander recipient counts
		/// only its own stacks; a team recipient totals across the commanders of teamId.
		/// </summary>
		private bool RecipientOwnsTroop(ICommonAdventureFacade facade, int teamId, IBacteriaOwner recipient, bool greaterOrEqual)
		{
			switch (recipient)
			{
				case ICommanderState commander:
					var commanderTroopCount= facade.Troops.GetForCommander(commander.Id).Where(x => x.Reference.FactionIndex == FactionIndex && x.Reference.UnitIndex == UnitIndex).Sum(y => y.Stats.Size);	
					return greaterOrEqual ? commanderTroopCount >= Value : commanderTroopCount < Value;
				case ITeamState team:
				{
					var teamTroopCount = 0;
					foreach (var commander in facade.Commanders.GetForTeam(teamId, false, false))
					{
						teamTroopCount += facade.Troops.GetForCommander(commander.Id).Where(x => x.Reference.FactionIndex == FactionIndex && x.Reference.UnitIndex == UnitIndex).Sum(y => y.Stats.Size);
			
						// we can early exit as soon as we win against the test
						if (greaterOrEqual && teamTroopCount >= Value)
							break;
					}
					// The less-than test always sees the full total here, since the loop only
					// breaks early for the >= test.
					return greaterOrEqual ? teamTroopCount >= Value : teamTroopCount < Value;
				}
				default:
					// Any other recipient type logs an error and reports false for both comparison
					// directions.
					Debug.LogError($"Recipient with type:{recipient.GetType()}. can't own troops! Random event can never meet it's requirement!");
					return false;
			}
		}

		/// <summary>
		/// True when the commander, or for a team recipient any commander of teamId, holds at least
		/// one artifact of ArtifactType, equipped or not; Any stops at the first commander that has
		/// one.
		/// </summary>
		private bool RecipientOwnsArtifact(ICommonAdventureFacade facade, int teamId, IBacteriaOwner recipient)
		{
			switch (recipient)
			{
				case ICommanderState commander:
					return facade.Artifacts.GetForOwner(commander.Id).FirstOrDefault(x => x.Type == ArtifactType) != null;
				case ITeamState team:
					return facade.Commanders.GetForTeam(teamId, false, false).Any(commander =>facade.Artifacts.GetForOwner(commander.Id).FirstOrDefault(x => x.Type == ArtifactType) != null);
				default:
					Debug.LogError($"Recipient with type:{recipient.GetType()}. can't own artifacts! Random event can never meet it's requirement!");
					return false;
			}
		}
		
		/// <summary>
		/// Same lookup as RecipientOwnsArtifact, but only artifacts whose IsEquipped flag is set
		/// count.
		/// </summary>
		private bool RecipientEquippedArtifact(ICommonAdventureFacade facade, int teamId, IBacteriaOwner recipient)
		{
			switch (recipient)
			{
				case ICommanderState commander:
					return facade.Artifacts.GetForOwner(commander.Id).FirstOrDefault(x => x.IsEquipped && x.Type == ArtifactType) != null;
				case ITeamState team:
					return facade.Commanders.GetForTeam(teamId, false, false).Any(commander =>facade.Artifacts.GetForOwner(commander.Id).FirstOrDefault(x => x.IsEquipped && x.Type == ArtifactType) != null);
				default:
					Debug.LogError($"Recipient with type:{recipient.GetType()}. can't own artifacts! Random event can never meet it's requirement!");
					return false;
			}
		}


		/// <summary>
		/// These predicates are reached only through the names in the LevelEditorShowIf attributes,
		/// so Preserve keeps Unity's code stripping from removing them as unused.
		/// </summary>
		[Preserve]
		private bool ShouldShowFactionIndexEditor()
		{
			// Faction and unit indices are read by both recipient troop checks and both troop
			// income checks; this list must stay in step with ShouldShowUnitIndexEditor.
			return RequirementType == RandomEventRequirementType.RecipientOwnsGreaterThanOrEqualTroop ||
			       RequirementType == RandomEventRequirementType.TroopIncomeGreaterThanOrEqual ||
			       RequirementType == RandomEventRequirementType.TroopIncomeLessThan || 
			       RequirementType == RandomEventRequirementType.RecipientOwnsLessThanTroop;
		}

		[Preserve]
		private bool ShouldShowUnitIndexEditor()
		{
			return RequirementType == RandomEventRequirementType.RecipientOwnsGreaterThanOrEqualTroop ||
			       RequirementType == RandomEventRequirementType.TroopIncomeGreaterThanOrEqual ||
			       RequirementType == RandomEventRequirementType.TroopIncomeLessThan || 
			       RequirementType == RandomEventRequirementType.RecipientOwnsLessThanTroop;
		}
		
		[Preserve]
		private bool ShouldShowEventReferenceEditor()
		{
			return RequirementType == RandomEventRequirementType.PriorEventDidHappen || RequirementType == RandomEventRequirementType.PriorEventDidNotHappen;
		}
		
		[Preserve]
		private bool ShouldShowGameVariableNameEditor()
		{
			return RequirementType == RandomEventRequirementType.GreaterThanOrEqualGameVariable || RequirementType == RandomEventRequirementType.LessThanGameVariable;
		}

		[Preserve]
		private bool ShouldShowEntityTypeEditor()
		{
			return RequirementType == RandomEventRequirementType.GreaterThanOrEqualEntitiesOwned ||
			       RequirementType == RandomEventRequirementType.LessThanEntitiesOwned;
		}

		[Preserve]
		private bool ShouldShowArtifactTypeEditor()
		{
			return RequirementType == RandomEventRequirementType.RecipientOwnsArtifact ||
			       RequirementType == RandomEventRequirementType.RecipientEquippedArtifact;
		}
		
		[Preserve]
		private bool ShouldShowValueEditor()
		{
			// Value is hidden only for the two prior-event checks.
			return RequirementType != RandomEventRequirementType.PriorEventDidHappen &&
			       RequirementType != RandomEventRequirementType.PriorEventDidNotHappen;
		}
		
		[Preserve]
		private bool IsResourceRequirementEditor()
		{
			// Lists the income, stockpile and generator-count types, which are the branches that
			// read ResourceType.
			return RequirementType == RandomEventRequirementType.GreaterThanOrEqualToResourceIncome ||
			       RequirementType == RandomEventRequirementType.LessThanOrEqualToResourceIncome ||
			       RequirementType == RandomEventRequirementType.GreaterThanOrEqualToResourceOwned ||
			       RequirementType == RandomEventRequirementType.GreaterThanOrEqualResourceGeneratorsOwned || 
			       RequirementType == RandomEventRequirementType.LessThanOrEqualResourceGeneratorsOwned;
		}
	}
}
