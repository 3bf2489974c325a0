/*
 * Shared base for the client and server AI information components, binding them to their empty
 * data and interface types.
 */
namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
   public abstract class CommonAiInformationComponent : AbstractMapEntityComponent<AiInformationComponentOverridableData, EmptyMapEntityComponentStaticData, IAiInformationComponent>, IAiInformationComponent
   {
   }
}
