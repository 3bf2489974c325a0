/*
 * Blueprint for the AI sensor component: it creates new default overridable and static data, and
 * maps to the server and client component classes with priority 0.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class AdventureAISensorComponent : AbstractMapEntityComponentBlueprint
	{
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new AISensorComponentOverridableData();
		}

		public override IMapEntityComponentStaticData CreateStaticData()
		{
			return new AISensorComponentStaticData();
		}

		public override System.Type ServerComponentType => typeof(ServerAISensorComponent);

		public override System.Type ClientComponentType => typeof(ClientAISensorComponent);

		public override int Priority => 0;
	}
}
