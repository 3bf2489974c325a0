/*
 * Exposes a building inside a town as a recruitment pool that only offers the troops its income
 * generator produces at the current level. The building stores no troop counts of its own. Counts,
 * additions and removals are all passed to the town recruitment pool of its parent entity, so the
 * building and the town share one stock. Initialize must run first, because it resolves the parent
 * pool and this entity's income generator. A pillaged building offers nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure {
	public class BuildingRecruitmentPoolComponent : BaseRecruitmentPoolComponent {
		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new BuildingRecruitmentPoolComponentOverridableData();
		}

		public override System.Type ServerComponentType => typeof(ServerBuildingRecruitmentPoolComponent);
		public override System.Type ClientComponentType => typeof(ClientBuildingRecruitmentPoolComponent);
	}


	[System.Serializable]
	public class BuildingRecruitmentPoolComponentOverridableData : IMapEntityComponentOverridableData {
	}

	public abstract class CommonBuildingRecruitmentPoolComponent :
		CommonBaseRecruitmentPoolComponent<BuildingRecruitmentPoolComponentOverridableData, BaseRecruitmentPoolComponentStaticData,
			IBuildingRecruitmentPoolComponent>, IBuildingRecruitmentPoolComponent {
		/// <summary>
		/// Town-level pool that holds the actual troop counts; resolved once in Initialize.
		/// </summary>
		private ITownRecruitmentPoolComponent _parentRecruitmentPoolComponent;
		/// <summary>
		/// Supplies the per-level troop lists that decide which troops this building may offer.
		/// </summary>
		private IIncomeGeneratorComponent _myIncomeGeneratorComponent;

		/// <summary>
		/// Fails fast with NullReferenceException when there is no parent entity, when the parent
		/// lacks an ITownRecruitmentPoolComponent, or when this entity lacks an
		/// IIncomeGeneratorComponent. The members below dereference both fields without null
		/// checks.
		/// </summary>
		public override void Initialize() {
			base.Initialize();

			IMapEntity parentEntity = AdventureFacade.MapEntities.GetParentEntity(Entity);
			if (parentEntity == null) {
				throw new System.NullReferenceException(
					$"No parent map entity found for entity: {Entity.NameKey} at {Entity.Position}");
			}

			_parentRecruitmentPoolComponent = parentEntity.GetComponent<ITownRecruitmentPoolComponent>();
			_myIncomeGeneratorComponent = Entity.GetComponent<IIncomeGeneratorComponent>();

			if (_parentRecruitmentPoolComponent == null) {
				throw new System.NullReferenceException("No town recruitment pool component found on parent map entity");
			}

			if (_myIncomeGeneratorComponent == null) {
				throw new System.NullReferenceException("No income generator component found on this map entity");
			}
		}

		/// <summary>
		/// Collects every troop produced at any level up to the current one, keeping one entry per
		/// faction, unit and upgrade triple. Each entry's Size is the town's current count for that
		/// triple. Example: level 1 produces A and level 2 produces A and B; at level 2 the result
		/// is A and B once each.
		/// </summary>
		public TroopReference[] AllEntries {
			get {
				if (Entity.GetIsPillaged()) {
					return new TroopReference[0];
				}

				List<TroopReference> list = new List<TroopReference>();
				int level = GetCurrentLevel();

				foreach (IncomeGeneratorLevelDefinition incomeForLevel in _myIncomeGeneratorComponent.IncomePerLevel) {
					if (incomeForLevel.Level <= level) {
						foreach (TroopIncome incomeTroop in incomeForLevel.Definition.Troops) {
							if (!list.Any(tr => tr.FactionIndex == incomeTroop.Reference.FactionIndex &&
							                    tr.UnitIndex == incomeTroop.Reference.UnitIndex &&
							                    tr.UpgradeType == incomeTroop.Reference.UpgradeType)) {
								list.Add(new TroopReference {
									FactionIndex = incomeTroop.Reference.FactionIndex,
									UnitIndex = incomeTroop.Reference.UnitIndex,
									Size = _parentRecruitmentPoolComponent.GetAvailableTroops(incomeTroop.Reference.FactionIndex,
										incomeTroop.Reference.UnitIndex, incomeTroop.Reference.UpgradeType),
									UpgradeType = incomeTroop.Reference.UpgradeType
								});
							}
						}
					}
				}

				return list.ToArray();
			}
		}

		/// <summary>
		/// Returns 0 unless this building produces that exact triple at its current level;
		/// otherwise it returns the shared town count.
		/// </summary>
		public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType) {
			if (!CanSupplyTroopForPurchase(factionIndex, unitIndex, upgradeType)) {
				return 0;
			}

			return _parentRecruitmentPoolComponent.GetAvailableTroops(factionIndex, unitIndex, upgradeType);
		}

		/// <summary>
		/// Checks from the highest upgrade down. It falls back to Vanilla even when the building
		/// produces no variant of the unit.
		/// </summary>
		public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex) {
			if (CanSupplyTroopForPurchase(factionIndex, unitIndex, TroopUpgradeType.SuperUpgraded)) {
				return TroopUpgradeType.SuperUpgraded;
			}

			if (CanSupplyTroopForPurchase(factionIndex, unitIndex, TroopUpgradeType.Upgraded)) {
				return TroopUpgradeType.Upgraded;
			}

			return TroopUpgradeType.Vanilla;
		}

		/// <summary>
		/// Uses the same level filter as CanSupplyTroopForPurchase, but compares whole references
		/// with == rather than individual fields.
		/// </summary>
		public bool GetIsProducing(TroopReference reference) {
			if (Entity.GetIsPillaged()) {
				return false;
			}

			int level = GetCurrentLevel();
			return _myIncomeGeneratorComponent.IncomePerLevel
				.Where(incomeForLevel => incomeForLevel.Level <= level)
				.Any(incomeForLevel => incomeForLevel.Definition.Troops.Any(ti => ti.Reference == reference));
		}

		/// <summary>
		/// Does not check CanSupplyTroopForPurchase; the amount goes straight into the shared town
		/// stock.
		/// </summary>
		public void AddAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount) {
			_parentRecruitmentPoolComponent.AddAvailableTroops(factionIndex, unitIndex, upgradeType, amount);
		}

		public void RemoveAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount) {
			_parentRecruitmentPoolComponent.RemoveAvailableTroops(factionIndex, unitIndex, upgradeType, amount);
		}

		/// <summary>
		/// Matches faction, unit and upgrade exactly across all levels at or below the current one,
		/// so a building that produces only Upgraded reports false for Vanilla.
		/// </summary>
		public bool CanSupplyTroopForPurchase(int factionIndex, int unitIndex, TroopUpgradeType upgradeType) {
			if (Entity.GetIsPillaged()) {
				return false;
			}

			int level = GetCurrentLevel();

			foreach (IncomeGeneratorLevelDefinition incomeForLevel in _myIncomeGeneratorComponent.IncomePerLevel) {
				if (incomeForLevel.Level <= level) {
					if (incomeForLevel.Definition.Troops.Any(incomeTroop =>
						    incomeTroop.Reference.FactionIndex == factionIndex &&
						    incomeTroop.Reference.UnitIndex == unitIndex &&
						    incomeTroop.Reference.UpgradeType == upgradeType)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A building sells at the base unit price, with no multiplier.
		/// </summary>
		public float UnitCostMultiplier => 1.0f;
		public IMapEntity MapEntity => Entity;

		public bool IsNeutral => false;
	}


	public class
		ClientBuildingRecruitmentPoolComponent : CommonBuildingRecruitmentPoolComponent, IClientMapEntityComponent {
		/// <summary>
		/// Opens the purchase menu before running the base interaction.
		/// </summary>
		public override void Interact(int interactorId, Vector2Int interactionPoint) {
			Interact(interactorId);
			base.Interact(interactorId, interactionPoint);
		}
	}


	public class
		ServerBuildingRecruitmentPoolComponent : CommonBuildingRecruitmentPoolComponent, IServerMapEntityComponent {
		public void HandleInteractResult(int interactorId, IMapEntityResult result) {
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder) {
		}
	}
}
