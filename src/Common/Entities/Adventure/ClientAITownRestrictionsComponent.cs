/*
 * Client-side AI town restrictions component; all of its behaviour comes from the shared base.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ClientAITownRestrictionsComponent : CommonAITownRestrictionsComponent
   {
   }
}
