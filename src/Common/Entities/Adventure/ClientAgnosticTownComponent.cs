
/*
 * Client counterpart of the agnostic town component, binding it to its data type with no added
 * behaviour.
 */
namespace SongsOfConquest.Common.Entities.Adventure 
{
	public class ClientAgnosticTownComponent : AbstractAdventureMapEntityComponent<AgnosticTownComponentOverridableData,
		EmptyMapEntityComponentStaticData, IAgnosticTownComponent>
   {
   }
}
