/*
 * Creates, removes and looks up map entity views by entity id, with added and removed callbacks, a
 * count, an array of all views and a full clear. Add takes the entity id, a ushort blueprint id
 * and a tile point. TryGetView follows the try pattern and passes the view back through an out
 * parameter.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Entities
{
	public interface IMapEntityViewManager
	{
		Action<int> OnViewAdded { get; set; }
		Action<int> OnViewRemoved { get; set; }
		IMapEntityView Add(int entityId, ushort blueprintId, Vector2Int point);
		void Remove(int entityId);
		void Clear();
		IMapEntityView GetView(int entityId);
		bool HasView(int entityId);
		bool TryGetView(int entityId, out IMapEntityView view);
		IMapEntityView[] All { get; }
		int Count { get; }
	}
}
