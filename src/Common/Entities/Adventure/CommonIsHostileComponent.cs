/*
 * Shared base for hostile entities. It exposes the editor identifier and leaves Spawn to the
 * client and server subclasses.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class CommonIsHostileComponent : AbstractAdventureMapEntityComponent<IsHostileComponentOverridableData, EmptyMapEntityComponentStaticData, IIsHostileComponent>,
		IIsHostileComponent
	{
		public abstract void Spawn();
		public string Identifier => OverridableData.Identifier;
	}
}
