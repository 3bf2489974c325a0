/*
 * Garrison of troop stacks on a map entity, shared by server and client. At each new turn in which
 * the owning team takes part, every stack grows by its growth rate, capped at its maximum size.
 * Battle casualties are subtracted from matching stacks. The entity yields no garrison and no
 * ballista while it is not in a workable state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class CommonGarrisonComponent : AbstractAdventureMapEntityComponent<GarrisonComponentOverridableData, EmptyMapEntityComponentStaticData, IGarrisonComponent>, IGarrisonComponent
	{
		[Inject] private ICommonAdventureFacade _adventureFacade;
		
		public override void Initialize()
		{
			// The turn handler is the only thing that grows stacks, so an instance that is never
			// initialized never grows.
			AdventureFacade.Commands.OnNewTurn += HandleNewTurn;
		}

		public override void Dispose()
		{
			AdventureFacade.Commands.OnNewTurn -= HandleNewTurn;
		}

		private void HandleNewTurn(OnNewTurnPayload payload)
		{
			int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);

			// Growth happens only on turns that include the owning team.
			if(payload.NewTurn.Teams.All(x => x.TeamId != owningTeamId))
				return;
			
			if (!IsInWorkableState())
			{
				return;
			}

			if (Entity.TryGetComponent<ILevelComponent>(out var levelComponent))
			{
				_ = levelComponent.Level;
			}

			if (OverridableData?.Garrison != null)
			{
				for (int i = 0; i < OverridableData.Garrison.Length; i++)
				{
					// A growth rate of 2 is used for any slot with no configured rate.
					int growthRate = 2;
					if (OverridableData.GrowthRates != null && OverridableData.GrowthRates.Length != 0 && OverridableData.GrowthRates.Length > i)
					{
						growthRate = OverridableData.GrowthRates[i];
					}
					// Example: size 5, rate 2, max 6 gives min(7, 6) = 6. MaxSizes is indexed like
					// Garrison without a length check, so both arrays need the same length.
					int newSize = Mathf.Min(OverridableData.Garrison[i].Size + growthRate, OverridableData.MaxSizes[i]);
					OverridableData.Garrison[i] = new TroopReference(OverridableData.Garrison[i], newSize);
				}
			}
		}

		public IEnumerable<TroopReference> GetCurrentGarrison()
		{
			if (!IsInWorkableState())
			{
				return Array.Empty<TroopReference>();
			}
			
			return OverridableData?.Garrison ?? Array.Empty<TroopReference>();
		}

		/// <summary>
		/// Each casualty reduces the first slot that compares equal to it under TroopReference's
		/// ==, clamped at zero. Example: 10 minus 4 gives 6, and 3 minus 5 gives 0. A casualty with
		/// no match is ignored.
		/// </summary>
		public void RemoveKilledTroops(IEnumerable<TroopReference> casualties)
		{
			if(OverridableData?.Garrison == null)
				return;
			
			foreach (var casualty in casualties)
			{
				for (int j = 0; j < OverridableData.Garrison.Length; j++)
				{
					if (OverridableData.Garrison[j] == casualty)
					{
						OverridableData.Garrison[j] = new TroopReference(OverridableData.Garrison[j], Mathf.Max(OverridableData.Garrison[j].Size - casualty.Size, 0));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns 1 only when the entity has a level component with a level above 1 and is in a
		/// workable state, otherwise 0.
		/// </summary>
		public int GetBallistasProvided()
		{
			if (!Entity.TryGetComponent<ILevelComponent>(out var levelComponent) || levelComponent.Level <= 1 || !IsInWorkableState())
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Workable means any building component is in the Normal state, and the parent entity is
		/// absent, not claimable, or claimed.
		/// </summary>
		private bool IsInWorkableState()
		{
			if (Entity.TryGetComponent<IIsBuildingComponent>(out var isBuildingComponent) &&
			    isBuildingComponent.State != BuildingState.Normal)
			{
				return false;
			}

			var parentEntity = _adventureFacade.MapEntities.GetParentEntity(Entity.Id);
			return (parentEntity == null ||
			        !parentEntity.TryGetComponent<IClaimableComponent>(out var nodeClaimableComponent) ||
			        nodeClaimableComponent.Status==MapEntityClaimState.Claimed);
		}
	}
}
