/*
 * Exposes the map held in the adventure state's level state through IMapProvider and lets callers
 * swap it. Reads tolerate a missing adventure or level state and return null. ReplaceMap writes
 * straight through and then raises OnMapReplaced unless the caller asks for silence. Dispose drops
 * the state reference, so later reads return null.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	//==================================================================================================================
	public class AdventureMapProvider : IMapProvider, IDisposable
	{
		//--------------------------------------------------------------------------------------------------------------
		private IAdventureState _adventureState;
		
		//--------------------------------------------------------------------------------------------------------------
		[Inject]
		public AdventureMapProvider(IAdventureState adventureState)
		{
			_adventureState = adventureState;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public Action OnMapReplaced
		{
			get; set;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public MapFormat GetMap()
		{
			// The null-conditional chain returns null instead of throwing when the state or its
			// level state is absent, which includes the case after Dispose.
			return _adventureState?.LevelState?.Map;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public void ReplaceMap(MapFormat map, bool silent)
		{
			_adventureState.LevelState.Map = map;
			
			// Listeners are raised only after the new map is stored, so a handler that calls
			// GetMap sees the replacement. Silent callers skip the notification entirely.
			if (!silent)
			{
				OnMapReplaced.SafeInvoke();
			}
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public void Dispose()
		{
			_adventureState = null;
		}
	}
}
