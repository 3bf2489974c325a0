/*
 * Extends the map entity view manager with fog actors keyed by entity id, callbacks for added and
 * removed fog actors, and a callback for when all fog actors are reinitialized at once.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure;

namespace SongsOfConquest.Client.Entities.Adventure
{
	public interface IAdventureMapEntityViewManager : IMapEntityViewManager
	{
		IEnumerable<IFogActor> GetFogActors();
		Action<int> OnFogActorAdded { get; set; }
		Action<int> OnFogActorRemoved { get; set; }
		Action OnAllFogActorsReinitialized { get; set; }
		IFogActor GetFogActor(int entityId);
	}
}
