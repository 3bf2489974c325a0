/*
 * Shared logic for an entity guarded by troops, used by the AI, client and server variants. The
 * guard type decides where the troops come from. They are either the editor-specified slots with a
 * size above zero, or an army generated from a gold value, faction and tier list. The random army
 * uses a seed built from map and entity values, so the same inputs request the same army.
 * CanInteract starts a fight only when troops exist and the battlefield is free.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class CommonIsGuardedComponent : AbstractAdventureMapEntityComponent<IsGuardedComponentOverridableData, IsGuardedComponentStaticData, IIsGuardedComponent>, IIsGuardedComponent
	{
		[Inject] private IArmyFactory _armyFactory;
		
		/// <summary>
		/// Rebuilds the troop list on every read. For Random guards, that means a fresh army
		/// factory call each time.
		/// </summary>
		public bool HasTroops => GetTroops().Length > 0;

		public IsGuardedType GuardedType
		{
			get => OverridableData.GuardedType;
			set => OverridableData.GuardedType = value;
		}

		public TroopReference[] GetTroops()
		{
			switch (OverridableData.GuardedType)
			{
				case IsGuardedType.Specified:
					return GetSpecifiedTroops();
				case IsGuardedType.Random:
					return GetRandomTroops();
				default:
					// Any other guard type has no troops, so HasTroops is false and CanInteract
					// lets the mover pass by.
					return new TroopReference[0];
			}
		}

		public override MapEntityValidationResult CanInteract(int interactorId)
		{
			MapEntityValidationResult.ResultType resultType = MapEntityValidationResult.ResultType.InteractAndStop;
			string localizationKey = null;
			if (!HasTroops)
			{
				resultType = MapEntityValidationResult.ResultType.IgnoreAndProceed;
			}
			
			// Checked only when a fight would start. A busy battlefield stops the mover and
			// returns a message key instead.
			if (resultType == MapEntityValidationResult.ResultType.InteractAndStop && AdventureFacade.Teams.IsBattlefieldOccupied())
			{
				resultType = MapEntityValidationResult.ResultType.IgnoreAndStop;
				localizationKey = "Adventure/SimTurns/BattlefieldIsOccupied";
			}
			
			return new MapEntityValidationResult
			{
				Result = resultType,
				ComponentType = GetType(),
				LocalizationKey = localizationKey
			};
		}

		/// <summary>
		/// Slots are checked in order 1 to 9, so the returned array keeps slot order and skips
		/// empty slots.
		/// </summary>
		private TroopReference[] GetSpecifiedTroops()
		{
			List<TroopReference> troopReferences = new List<TroopReference>();

			if (OverridableData.Troop1.Size > 0)
				troopReferences.Add(OverridableData.Troop1);
			if (OverridableData.Troop2.Size > 0)
				troopReferences.Add(OverridableData.Troop2);
			if (OverridableData.Troop3.Size > 0)
				troopReferences.Add(OverridableData.Troop3);
			if (OverridableData.Troop4.Size > 0)
				troopReferences.Add(OverridableData.Troop4);
			if (OverridableData.Troop5.Size > 0)
				troopReferences.Add(OverridableData.Troop5);
			if (OverridableData.Troop6.Size > 0)
				troopReferences.Add(OverridableData.Troop6);
			if (OverridableData.Troop7.Size > 0)
				troopReferences.Add(OverridableData.Troop7);
			if (OverridableData.Troop8.Size > 0)
				troopReferences.Add(OverridableData.Troop8);
			if (OverridableData.Troop9.Size > 0)
				troopReferences.Add(OverridableData.Troop9);

			return troopReferences.ToArray();
		}

		private TroopReference[] GetRandomTroops()
		{
			// The seed is a plain sum. For example, an instance seed of 1000, blueprint 3, id 42
			// and position (10, 7) give 1062.
			int seed = AdventureFacade.InstanceRandomSeed + Entity.BlueprintId + Entity.Id + Entity.Position.x + Entity.Position.y;
			// Stacks of size zero from the factory are dropped, matching the filter used for
			// specified troops.
			return _armyFactory.Create(OverridableData.GoldValue, OverridableData.Faction.FactionIndex, OverridableData.Tier.ToArray(), 5, new TroopUpgradeType[1], seed)
				.Troops.Where(x => x.Size > 0)
				.ToArray();
		}
	}
}
