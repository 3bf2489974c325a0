/*
 * Blueprint that copies a designer-set location status and a set of blocking points, given in
 * local coordinates, into each entity's overridable data.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class LocationComponent : AbstractMapEntityComponentBlueprint {
		public LocationComponentStatus Status;
		public List<Vector2Int> LocalBlockingPoints = new List<Vector2Int>();

		/// <summary>
		/// ToArray gives each entity its own array, so editing one entity's blocking points leaves
		/// the blueprint and other entities unchanged.
		/// </summary>
		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new LocationComponentOverridableData {
				Status = Status,
				LocalBlockingPoints = LocalBlockingPoints.ToArray()
			};
		}

		public override Type ServerComponentType => typeof(ServerLocationComponent);
		public override Type ClientComponentType => typeof(ClientLocationComponent);

		public override int Priority => 0;
	}

	[Serializable]
	public class LocationComponentOverridableData : IMapEntityComponentOverridableData {
		public LocationComponentStatus Status;
		public Vector2Int[] LocalBlockingPoints;
	}
}
