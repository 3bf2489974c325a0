/*
 * Client-side main-menu view node; it adds nothing to the common base.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ClientMainMenuViewNodeComponent : CommonMainMenuViewNodeComponent
	{
	}
}
