using Fennelia.Selection;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.Adventure.Commander;

namespace SongsOfConquest.Client.Entities
{
	/// <summary>
	/// The scene view of a map entity; Recycle gives it back for reuse instead of destroying it.
	/// </summary>
	public interface IMapEntityView : IOutlineable, ISpecialEffectTarget
	{
		void Recycle();
		/// <summary>
		/// Anchors for menus and the camera that are separate from the root transform.
		/// </summary>
		Transform MenuNode { get; }
		Transform CameraNode { get; }
		/// <summary>
		/// Links the view to the map entity state with this id.
		/// </summary>
		int MapEntityStateId { get; }
		IViewComponent MapEntityViewComponent { get; }
		Bounds ColliderBounds { get; }
		GameObject gameObject { get; }
		MapEntityFogReporter FogReporter { get; }
		/// <summary>
		/// Where the view sits in the world, and the transform that places it.
		/// </summary>
		Vector3 WorldPosition { get; }
		SongsOfConquest.Client.UI.ITransform WorldTransform { get; }
	}
}
