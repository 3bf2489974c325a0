/*
 * Relays map change events to callbacks registered per tile. The constructor subscribes to the
 * manager's OnChanged and Dispose unsubscribes. In between, each change runs every callback whose
 * position is among the changed ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	public class MapChangeSubscriber : IMapChangeSubscriber, IDisposable
	{
		private readonly IMapManager _mapManager;
		private struct UpdateCallbackContainer
		{
			public Vector2Int position;
			public Action callback;
		}
		private List<UpdateCallbackContainer> _updateCallbackContainers = new List<UpdateCallbackContainer>();

		public MapChangeSubscriber(IMapManager mapManager)
		{
			_mapManager = mapManager;
			_mapManager.OnChanged += HandleMapChanged;
		}

		public void Dispose()
		{
			_mapManager.OnChanged -= HandleMapChanged;
		}

		public void RegisterForUpdates(Vector2Int position, Action callback)
		{
			var updateContainer = new UpdateCallbackContainer
			{
				position = position,
				callback = callback
			};
			_updateCallbackContainers.Add(updateContainer);
		}

		/// <summary>
		/// Removes every registration of the delegate, whatever its position. The index only
		/// advances when nothing was removed, so adjacent matches are not skipped.
		/// </summary>
		public void UnregisterForUpdates(Action callback)
		{
			for (var i = 0; i < _updateCallbackContainers.Count;)
			{
				if (_updateCallbackContainers[i].callback == callback)
				{
					_updateCallbackContainers.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// A callback registered for several changed positions runs once per registration.
		/// </summary>
		private void HandleMapChanged(Vector2Int[] positions)
		{
			for (var i = 0; i < _updateCallbackContainers.Count; i++)
			{
				var container = _updateCallbackContainers[i];
				if (Contains(positions, container.position))
				{
					container.callback?.Invoke();
				}
			}
		}

		private static bool Contains(IReadOnlyList<Vector2Int> positions, Vector2Int position)
		{
			for (var i = 0; i < positions.Count; i++)
			{
				if (positions[i] == position)
				{
					return true;
				}
			}
			return false;
		}
	}
}
