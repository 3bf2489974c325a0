/*
 * Defines tile footprints for the small and large entity shapes, and the action-provider component
 * shared by client and server. GetActionProviders returns nothing to any team that does not own
 * the entity. When the entity has a claimable component, it keeps only the providers allowed for
 * that component's current status. EnableActions lets a parent entity's action provider decide
 * through its EnableChildActions flag; otherwise the entity's own flag applies.
 */
namespace SongsOfConquest.Common.Entities {
	using System.Linq;
	using Common;
	using Common.GameActions;
	using Common.Gamestate;
	using Zenject;

	public static class ComponentShape {
		public enum Type {
			Small = 0,
			Large = 8
		}

		public static UnityEngine.Vector2Int[] SHAPE_SMALL = new UnityEngine.Vector2Int[] {
			new UnityEngine.Vector2Int(0, 0)
		};

		/// <summary>
		/// Nine offsets forming a 3x3 block centred on the entity's own cell, from (-1,-1) to
		/// (1,1).
		/// </summary>
		public static UnityEngine.Vector2Int[] SHAPE_LARGE = new UnityEngine.Vector2Int[] {
			new UnityEngine.Vector2Int(-1, -1),
			new UnityEngine.Vector2Int(0, -1),
			new UnityEngine.Vector2Int(1, -1),
			new UnityEngine.Vector2Int(-1, 0),
			new UnityEngine.Vector2Int(0, 0),
			new UnityEngine.Vector2Int(1, 0),
			new UnityEngine.Vector2Int(-1, 1),
			new UnityEngine.Vector2Int(0, 1),
			new UnityEngine.Vector2Int(1, 1)
		};

		/// <summary>
		/// Only Small and Large map to a shape; any other value, such as an integer cast to Type,
		/// throws.
		/// </summary>
		public static UnityEngine.Vector2Int[] GetShape(Type type) {
			return type switch {
				Type.Small => SHAPE_SMALL,
				Type.Large => SHAPE_LARGE,
				_                => throw new System.NotImplementedException($"Missing implementation for {type}"),
			};
		}
	}

	public abstract class CommonActionProviderComponent
	: AbstractMapEntityComponent<ActionProviderComponentOverridableData, SelectableComponentStaticData,
		IActionProviderComponent>, IActionProviderComponent, IClientMapEntityComponent {
		[Inject] ICommonAdventureFacade _adventureFacade;

		public IScriptableObjectActionProvider[] GetActionProviders(int teamId) {
			var ownerId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
			// A team that does not own the entity gets an empty array rather than null, so callers
			// can iterate without checking.
			if (ownerId != teamId) {
				return System.Array.Empty<IScriptableObjectActionProvider>();
			}

			var closestClaimable = _adventureFacade.MapEntities.GetClaimableComponent(Entity.Id);
			if (closestClaimable != null) {
				// AllowedForStates and Status are combined bitwise, so a provider is kept when it
				// shares at least one flag with the current status. For example, allowed flags
				// 0b011 with status 0b010 keep the provider, while allowed flags 0b001 drop it.
				return StaticData.ActionProviders.Where(x =>
					       (x.AllowedForStates & closestClaimable.Status) != 0)
				       .ToArray();
			}

			// With no claimable component, the static array itself is returned unfiltered.
			return StaticData.ActionProviders;
		}

		public string SelectionSoundKey => OverridableData?.SelectionSoundKey ?? string.Empty;

		public bool EnableActions {
			get {
				var parentEntity = _adventureFacade.MapEntities.GetParentEntity(Entity);
				// A parent's EnableChildActions fully replaces this entity's own EnableActions,
				// even when the entity's own flag is false.
				if (parentEntity != null && parentEntity.TryGetComponent(out IActionProviderComponent parentActionProviderComponent)) {
					return parentActionProviderComponent.EnableChildActions;
				}
				
				// With no overridable data, actions default to enabled.
				return OverridableData?.EnableActions ?? true;
			}
		}

		public bool EnableChildActions => OverridableData?.EnableChildActions ?? true;
	}

	public class ClientActionProviderComponent : CommonActionProviderComponent {
	}

	public class ServerActionProviderComponent : CommonActionProviderComponent, IServerMapEntityComponent {
		public void HandleInteractResult(int interactorId, IMapEntityResult result) { }

		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder) { }
	}
}
