/*
 * Client-side AI information component, adding nothing to the shared base.
 */
namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
   public class ClientAiInformationComponent : CommonAiInformationComponent, IClientMapEntityComponent
   {
   }
}
