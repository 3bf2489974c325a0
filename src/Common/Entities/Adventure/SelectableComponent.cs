/*
 * Defines a selectable map entity component with separate sounds for selecting and deselecting.
 * The blueprint holds the two serialized keys and copies them into static data at creation, and
 * the runtime client and server components read the keys from there. Selecting always answers
 * InteractAndStop with the select sound, and the blueprint's priority of 999 ranks it ahead of
 * other components.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class SelectableComponent : AbstractMapEntityComponentBlueprint
    {
	    /// <summary>
	    /// Keeps values saved under the older field name loading into the select sound key.
	    /// </summary>
	    [UnityEngine.Serialization.FormerlySerializedAsAttribute("_soundKey")]
	    [SerializeField] private string _selectSoundKey;
	    [SerializeField] private string _deselectSoundKey;
	    
	    
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
	        return new SelectableComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
	        return new SelectableComponentStaticData()
	        {
		        SelectSoundKey = _selectSoundKey,
		        DeselectSoundKey = _deselectSoundKey
	        };
        }


		public string SelectSoundKey => _selectSoundKey;

		public string DeselectSoundKey => _deselectSoundKey;

		
		public override Type ServerComponentType => typeof(ServerSelectableComponent);

		public override Type ClientComponentType => typeof(ClientSelectableComponent);

		//Steal priority from other components so this one gets the first ShowMenu/DidVisitDetails chance
		public override int Priority => 999;


		/// <summary>
		/// Overwrites both keys on the blueprint. Static data created earlier keeps the old
		/// strings, because CreateStaticData copies them at creation time.
		/// </summary>
		public void InitializeInternal(string selectSoundKey, string deselectSoundKey)
		{
			_selectSoundKey = selectSoundKey;
			_deselectSoundKey = deselectSoundKey;
		}

		
	}

    [Serializable]
    public class SelectableComponentOverridableData : IMapEntityComponentOverridableData
    {
	    
    }
    
    
    public class SelectableComponentStaticData : IMapEntityComponentStaticData
    {
	    public string SelectSoundKey;
	    public string DeselectSoundKey { get; set; }
    }

    public abstract class CommonSelectableComponent : AbstractAdventureMapEntityComponent<SelectableComponentOverridableData, SelectableComponentStaticData, ISelectableComponent>, ISelectableComponent
    {
	    public string SelectSoundKey => StaticData.SelectSoundKey;
	    public string DeselectSoundKey => StaticData.DeselectSoundKey;


	    /// <summary>
	    /// The team id is not read, so every team gets the same answer. ComponentType is set to the
	    /// concrete runtime type from GetType.
	    /// </summary>
	    public override MapEntityValidationResult CanSelect(int teamId)
	    {
		    return new MapEntityValidationResult
		    {
			    Result = MapEntityValidationResult.ResultType.InteractAndStop,
			    ComponentType = GetType(),
			    SoundKey = StaticData.SelectSoundKey
		    };
	    }
    }
    public class ClientSelectableComponent : CommonSelectableComponent, IClientMapEntityComponent
    {
    }
    
    /// <summary>
    /// The server side takes no action for either interact or trigger results.
    /// </summary>
    public class ServerSelectableComponent : CommonSelectableComponent, IServerMapEntityComponent
    {
	    

	    public void HandleInteractResult(int interactorId, IMapEntityResult result)
	    {
	    }

	    public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
	    {
		    
	    }
    }
    
}
