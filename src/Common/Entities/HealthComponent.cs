/*
 * Blueprint that gives an entity a health component at full health, with the designer-set Health
 * as the maximum. The data object wraps that maximum in a modifiable stat, which can be purged of
 * its modifiers.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using Fennelia.UtilityAI;
	using UnityEngine;

	public class HealthComponent : AbstractMapEntityComponentBlueprint {
		/// <summary>
		/// The maximum health copied into each new entity's data; it defaults to 10.
		/// </summary>
		public int Health = 10;

		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new HealthComponentOverridableData {
				MaxHealth = Health,
				HealthLost = 0
			};
		}

		public override Type ServerComponentType => typeof(ServerHealthComponent);

		public override Type ClientComponentType => typeof(ClientHealthComponent);

		public override Type AIComponentType => typeof(AIHealthComponent);

		public override int Priority => 0;
	}

	[Serializable]
	public class HealthComponentOverridableData : IMapEntityComponentOverridableData, IPurgeModifiableStats {
		public int MaxHealth;
		public int HealthLost;

		public ModifiableStatsInt MaxHealthModifiable;

		/// <summary>
		/// The getter and setter read and write this instance's MaxHealth field, so changes made
		/// through the modifiable stat land on the serialized value.
		/// </summary>
		public HealthComponentOverridableData() {
			MaxHealthModifiable = new ModifiableStatsInt(
				() => MaxHealth,
				x => MaxHealth = x,
				null,
				null,
				null,
				null
			);
		}

		public void PurgeModifiableStats() {
			MaxHealthModifiable.PurgeModifiableStats();
		}
	}
}
