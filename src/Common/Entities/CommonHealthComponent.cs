/*
 * Tracks damage as an amount of health lost, measured against a modifiable maximum. Each write to
 * HealthLost raises OnHealthChanged with the change, the remaining health and the remaining
 * fraction.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using UnityEngine;

	public abstract class CommonHealthComponent :
		AbstractMapEntityComponent<HealthComponentOverridableData, EmptyMapEntityComponentStaticData, IHealthComponent>,
		IHealthComponent {
		/// <summary>
		/// Clamped at zero, so overkill never goes negative: a maximum of 10 with 13 lost gives 0.
		/// </summary>
		public int HealthLeft => Mathf.Max(0, MaxHealth.GetValue() - HealthLost);

		public int HealthLost {
			get => OverridableData.HealthLost;
			set {
				var originalHealthLost = OverridableData.HealthLost;
				OverridableData.HealthLost = value;
				// The change is measured after storing the value, so healing gives a negative
				// change. The event still fires when the change is zero.
				var healthChange = OverridableData.HealthLost - originalHealthLost;

				// The fraction is 0 when the maximum is 0, which avoids a division by zero. For
				// example, a maximum of 10 with 4 lost gives 6 health and 0.6.
				OnHealthChanged?.Invoke(new HealthChangePayload {
					Change = healthChange,
					ResultingHealth = HealthLeft,
					ResultingHealthPercent = MaxHealth.GetValue() > 0 ? (float)HealthLeft / (float)MaxHealth.GetValue() : 0.0f
				});
			}
		}

		public ModifiableStatsInt MaxHealth => OverridableData.MaxHealthModifiable;

		public Action<HealthChangePayload> OnHealthChanged { get; set; }
	}

	public class ClientHealthComponent : CommonHealthComponent, IClientMapEntityComponent { }

	public class ServerHealthComponent : CommonHealthComponent, IServerMapEntityComponent {
		public void HandleInteractResult(int interactorId, IMapEntityResult result) { }

		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder) { }
	}

	public class AIHealthComponent : CommonHealthComponent, IAIMapEntityComponent {
		public System.Collections.Generic.IEnumerable<Fennelia.UtilityAI.IAiAction> GetInteractionActions(int interactorId) {
			return System.Linq.Enumerable.Empty<Fennelia.UtilityAI.IAiAction>();
		}
	}
}
