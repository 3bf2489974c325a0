/*
 * Server dwelling variant that copies its dwelling tuning and current interactable data into each
 * newly spawned entity.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerDwellingBasedOnFactionComponent : AbstractServerBasedOnFactionComponent<DwellingBasedOnFactionComponentOverridableData>
	{
		protected override void ModifyOverrideableData(IMapEntityState state, DwellingBasedOnFactionComponentOverridableData overridableData)
		{
			if (state.TryGetComponentData<TroopDwellingComponentOverridableData>(out var dwellingData))
			{
				dwellingData.SizeIncreaseMultiplier = overridableData.SizeIncreaseMultiplier;
				dwellingData.SizeMaxMultiplier = overridableData.SizeMaxMultiplier;
				dwellingData.SizeStartingMultiplier = overridableData.SizeStartingMultiplier;
				dwellingData.HasResearchOverride = overridableData.HasResearch;
				dwellingData.IsNeutral = overridableData.AllowOutOfFactionPurchases;
				// Without the override flag, the spawned dwelling's own cost multiplier stays.
				if (overridableData.CostMultiplier.overrideDefaultValue)
				{
					dwellingData.CostMultiplier = overridableData.CostMultiplier;
				}
			}

			if (state.TryGetComponentData<InteractableComponentOverridableData>(out var interactableData))
			{
				// Interactable settings come from this entity's current data, not the blueprint,
				// so they carry over to each respawn.
				var currentInteractableData = Entity.GetComponentOverridableData<InteractableComponentOverridableData>();
				if (currentInteractableData != null)
				{
					currentInteractableData.CopyTo(interactableData);
				}
			}
		}
	}
}
