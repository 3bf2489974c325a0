/*
 * Declares an asynchronous load that takes a team state and a commander state and yields a
 * GameObject through Async.
 */
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewPrefabLoader
	{
		Async<GameObject> Load(ITeamState team, ICommanderState commanderState);
	}
}
