/*
 * Keys commander views and fog-of-war actors by commander id, with separate added and removed
 * callbacks for views and for fog actors. HasView checks one id, GetViews returns all view ids as
 * an array, and MovingCommanderId names a single commander by id.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewManager
	{
		IEnumerable<IFogActor> GetFogOfWarActors();
		IFogActor GetFogActor(int commanderId);

		ICommanderViewLookup GetViewLookup(int commanderId);
		ICommanderViewController GetViewController(int commanderId);
		bool HasView(int commanderId);

		Action<int> OnViewAdded { get; set; }
		Action<int> OnViewRemoved { get; set; }
		Action<int> OnFogActorAdded { get; set; }
		Action<int> OnFogActorRemoved { get; set; }

		int MovingCommanderId { get; }
		int[] GetViews();
	}
}
