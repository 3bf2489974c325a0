/*
 * Blueprint whose per-entity data carries no fields and whose server and client components have no
 * behaviour. It declares no AI component type, so AI entities built from a blueprint leave it out.
 */
namespace SongsOfConquest.Common.Entities {
	using System;

	public class DeprecatedComponent : AbstractMapEntityComponentBlueprint {
		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new DeprecatedComponentOverridableData();
		}

		public override Type ServerComponentType => typeof(ServerDeprecatedComponent);
		public override Type ClientComponentType => typeof(ClientDeprecatedComponent);
	}

	[Serializable]
	public class DeprecatedComponentOverridableData : IMapEntityComponentOverridableData {
	}

	public class ClientDeprecatedComponent
		: AbstractMapEntityComponent<DeprecatedComponentOverridableData, EmptyMapEntityComponentStaticData,
			IDeprecatedComponent> {
	}

	public class ServerDeprecatedComponent
		: AbstractMapEntityComponent<DeprecatedComponentOverridableData, EmptyMapEntityComponentStaticData,
			IDeprecatedComponent>, IServerMapEntityComponent {
		/// <summary>
		/// Both server handlers are empty, so interactions and triggers on this component have no
		/// effect.
		/// </summary>
		public void HandleInteractResult(int interactorId, IMapEntityResult result) { }

		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder) { }
	}
}
