/*
 * Defines a settlement component whose only data is a settlement type chosen on the blueprint. The
 * blueprint copies that type into static data, and both runtime components expose it through Type.
 * The overridable data holds nothing.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class SettlementComponent : AbstractMapEntityComponentBlueprint
	{
		[UnityEngine.SerializeField]
		private SettlementType _type;


		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new SettlementComponentOverridableData();
		}

		/// <summary>
		/// The type is copied when static data is created, so later edits to the serialized field
		/// only affect static data created afterwards.
		/// </summary>
		public override IMapEntityComponentStaticData CreateStaticData()
		{
			return new SettlementComponentStaticData()
			{
				Type = _type
			};
		}
		
		
		public override Type ServerComponentType => typeof(ServerSettlementComponent);

		public override Type ClientComponentType => typeof(ClientSettlementComponent);

		/// <summary>
		/// Priority 0 ranks this below components with higher values, such as the selectable
		/// component at 999.
		/// </summary>
		public override int Priority => 0;

	}
	
	[Serializable]
	public class SettlementComponentOverridableData : IMapEntityComponentOverridableData
	{
		
	}

	[Serializable]
	public class SettlementComponentStaticData : IMapEntityComponentStaticData
	{
		public SettlementType Type;
	}

	public abstract class CommonSettlementComponent :  AbstractMapEntityComponent<SettlementComponentOverridableData, SettlementComponentStaticData, ISettlementComponent>, ISettlementComponent
	{

		public SettlementType Type => StaticData.Type;
		

	    
	}

	public class ClientSettlementComponent : CommonSettlementComponent, IClientMapEntityComponent
	{
		
	}
    
	/// <summary>
	/// Initialize and Dispose are overridden with empty bodies and no base call, so the base
	/// versions do not run here. Interact and trigger results are ignored.
	/// </summary>
	public class ServerSettlementComponent : CommonSettlementComponent, IServerMapEntityComponent
	{
		public override void Initialize()
		{

		}

		public override void Dispose()
		{

		}

		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{

		}

		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
		{
			
		}
	}
}
