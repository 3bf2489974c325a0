/*
 * Blueprint holding a faction reference. It creates data carrying that reference, and both server
 * and client use CommonFactionComponent for it.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class FactionComponent : AbstractMapEntityComponentBlueprint
	{
		[SerializeField] private FactionReference _faction;
		
		
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new FactionComponentOverridableData()
			{
				Faction = _faction
			};
		}

		public override Type ServerComponentType
		{
			get { return typeof(CommonFactionComponent); }
		}

		public override Type ClientComponentType
		{
			get { return typeof(CommonFactionComponent); }
		}

		public override int Priority
		{
			get { return 0; }
		}

		/// <summary>
		/// Changing this changes the blueprint's value, so only overridable data created afterwards
		/// picks it up.
		/// </summary>
		public FactionReference Faction
		{
			get{ return _faction;}
			set{ _faction = value; }
		}
	}

	[Serializable]
	public class FactionComponentOverridableData : IMapEntityComponentOverridableData
	{
		[LevelEditor("LevelEditor/FactionComponentOverridableData/FactionIndex")]
		public FactionReference Faction;
	}
}
