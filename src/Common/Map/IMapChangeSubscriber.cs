/*
 * Registers a callback for one map position; unregistering takes only the callback, not the
 * position.
 */
namespace SongsOfConquest.Common.Map
{
	using System;
	using UnityEngine;

	public interface IMapChangeSubscriber
	{
		void RegisterForUpdates(Vector2Int position, Action callback);
		void UnregisterForUpdates(Action callback);
	}
}
