/*
 * Fills adventure region data and supplies spawn points for regions. GetRegionSpawnPoints returns
 * the distinct tiles next to each interaction point of towns and settlements. FillData handles one
 * position at a time. It records the map entity there if the region's tiles can interact with it,
 * then any commander stored in that entity, then any commander standing on that position. Both
 * tables are keyed by id, so a second position that reaches an entity or commander already present
 * adds nothing, and ClearData empties both tables before a refill.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Regions
{
	public class AdventureRegionDataFiller : IRegionDataFiller<AdventureRegionData>
	{
		ICommonAdventureFacade _facade;
		public AdventureRegionDataFiller(ICommonAdventureFacade facade)
		{
			_facade = facade;
		}

		/// <summary>
		/// Entities without an interactable component add no candidates. Distinct removes tiles
		/// shared by the neighbourhoods of adjacent interaction points.
		/// </summary>
		public Vector2Int[] GetRegionSpawnPoints()
		{
			var candidates = new List<Vector2Int>();
			var entities = new List<IMapEntity>();
			entities.AddRange(_facade.MapEntities.GetAllWithinCategory(MapEntityCategory.Town));
			entities.AddRange(_facade.MapEntities.GetAllWithinCategory(MapEntityCategory.Settlement));

			foreach (var entity in entities)
			{
				var interactables = entity.GetComponent<IInteractableComponent>();
				if (interactables == null)
					continue;

				foreach (var interactionPoint in interactables.CalculatedInteractionPoints)
				{
					foreach(var neighbourPoint in interactionPoint.GetNeighbourPoints())
						candidates.Add(neighbourPoint);
				}
			}

			return candidates.Distinct().ToArray();
		}

		public void FillData(AdventureRegionData data, ITeamState team, Vector2Int[] tiles, Vector2Int position)
		{
			// A null team is passed on as id -1.
			var mapEntity = _facade.MapEntities.GetAt(team?.Id ?? -1, position);
			// The stored-commander lookup runs only when the entity is newly added here. If it was
			// already recorded, TryAddEntity returns false and the stored commander is not looked
			// up again.
			if (mapEntity != null && TryAddEntity(data, tiles, position, mapEntity))
			{
				if (mapEntity.TryGetComponent<ICommanderStorageComponent>(out var storage) &&
					storage.HasStoredCommander)
				{
					var commander = _facade.Commanders.Get(storage.StoredCommanderId);
					if (commander != null)
						AddCommander(data, position, commander, mapEntity);
				}
			}

			// This runs whether or not an entity was found, so mapEntity may be null and the town
			// wall gate rule in AddCommander is then skipped.
			var unit = _facade.Commanders.GetAtPoint(team?.Id ?? -1, position);
			if (unit != null)
				AddCommander(data, position, unit, mapEntity);
		}

		/// <summary>
		/// Returns true only when this call adds the entity. The ContainsKey check at the top keeps
		/// the later Add calls from throwing on duplicate ids.
		/// </summary>
		bool TryAddEntity(
			AdventureRegionData data,
			Vector2Int[] tiles,
			Vector2Int position,
			IMapEntity mapEntity)
		{
			if (data.Entities.ContainsKey(mapEntity.Id))
				return false;

			if (!mapEntity.IsValidForAdventureRegion())
				return false;

			var interactables = mapEntity.GetComponent<IInteractableComponent>();
			if (interactables == null)
				return false;

			// Can be interacted with from current position
			var interactionPoints = interactables.CalculatedInteractionPoints;
			// An entity with a single interaction point on this very position is added without
			// checking neighbour tiles.
			if (interactionPoints.Length == 1 && interactionPoints[0] == position)
			{
				data.Entities.Add(mapEntity.Id, new MapEntityRegionData()
				{
					Entity = mapEntity,
					DestroysAfterInteraction = mapEntity.DestroysAfterInteraction()
				});

				return true;
			}

			// Check for neighbours
			foreach (var tile in tiles)
			{
				foreach (var interactionPoint in interactionPoints)
				{
					// The first pair of region tile and interaction point that are neighbours with
					// a valid elevation difference adds the entity. The remaining pairs are not
					// checked.
					if (!_facade.Level.AreNeighboursWithValidElevationDifference(tile, interactionPoint))
						continue;

					data.Entities.Add(mapEntity.Id, new MapEntityRegionData()
					{
						Entity = mapEntity,
						DestroysAfterInteraction = mapEntity.DestroysAfterInteraction()
					});

					return true;
				}
			}

			return false;
		}

		void AddCommander(
			AdventureRegionData data,
			Vector2Int position,
			ICommanderState commander,
			IMapEntity mapEntity)
		{
			// A commander already recorded, whether found in storage or on the tile, is not added
			// twice.
			if (data.Commanders.ContainsKey(commander.Id))
				return;

			// Do not add if position does not match the commander's position and mapEntity has a town wall gate
			if (position != commander.Position &&
				mapEntity != null &&
				mapEntity.HasComponent<ITownWallGateComponent>())
				return;

			data.Commanders.Add(commander.Id, commander);
		}

		/// <summary>
		/// Both tables are emptied in place, so anything holding a reference to them sees the
		/// cleared state.
		/// </summary>
		public void ClearData(AdventureRegionData data)
		{
			data.Commanders.Clear();
			data.Entities.Clear();
		}
	}
}
