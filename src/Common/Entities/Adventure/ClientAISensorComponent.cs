/*
 * Client-side AI sensor component, adding nothing to the shared base.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ClientAISensorComponent : CommonAISensorComponent
	{
	}
}
