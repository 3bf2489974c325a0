/*
 * Holds one region's lookup tables, keyed by id: the map entities it can reach and the commanders
 * found on its tiles.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Regions
{
	public class AdventureRegionData
	{
		public Dictionary<int, MapEntityRegionData> Entities = new Dictionary<int, MapEntityRegionData>();
		public Dictionary<int, ICommanderState> Commanders = new Dictionary<int, ICommanderState>();
	}
}
