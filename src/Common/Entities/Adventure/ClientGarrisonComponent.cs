/*
 * Client-side garrison component; all behaviour comes from CommonGarrisonComponent.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ClientGarrisonComponent : CommonGarrisonComponent, IClientMapEntityComponent
	{
	}
}
