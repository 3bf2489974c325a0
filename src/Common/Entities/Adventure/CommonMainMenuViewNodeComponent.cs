/*
 * Shared base for main-menu view node components, typed to their node data.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class CommonMainMenuViewNodeComponent : AbstractAdventureMapEntityComponent<MainMenuViewNodeComponentOverridableData, EmptyMapEntityComponentStaticData, IMainMenuViewNodeComponent>, IMainMenuViewNodeComponent
	{
	}
}
