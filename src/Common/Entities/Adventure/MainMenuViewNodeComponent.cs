/*
 * Blueprint for nodes of the main menu's map view. The data gives a node name, the name of the
 * next node, an atmosphere, a main faction, and the zoom, pan and offset settings. The blueprint
 * itself has no settings and creates empty data.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class MainMenuViewNodeComponent : AbstractMapEntityComponentBlueprint
	{
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new MainMenuViewNodeComponentOverridableData();
		}

		public override Type ServerComponentType
		{
			get { return typeof(ServerMainMenuViewNodeComponent); }
		}

		public override Type ClientComponentType
		{
			get { return typeof(ClientMainMenuViewNodeComponent); }
		}

		public override int Priority
		{
			get { return 0; }
		}
	}

	[Serializable]
	public class MainMenuViewNodeComponentOverridableData : IMapEntityComponentOverridableData
	{
		[LevelEditor("LevelEditor/Identifier")] public string Name;

		[LevelEditor("Atmosphere")]
		public AtmosphereCondition Atmosphere;

		/// <summary>
		/// Refers to another node by the value of its Name field.
		/// </summary>
		[LevelEditor("Next Node")]
		public string NextNodeName;

		[LevelEditor("Main Faction")] public FactionTypes MainFaction;

		/// <summary>
		/// Limited to 0–1 in the editor.
		/// </summary>
		[LevelEditor("Zoom Level"), MinMaxSliderFloat(0, 1)]
		public float ZoomLevel = 0.25f;

		/// <summary>
		/// Labelled as relative, like Offset below.
		/// </summary>
		[LevelEditor("Pan Target (Relative)")]
		public Vector2Int PanTarget = new Vector2Int(5, 0);

		[LevelEditor("Pan Speed")]
		public float PanSpeed = 0.1f;

		[LevelEditor("Offset (Relative)")]
		public Vector2Int Offset = Vector2Int.zero;
	}
}
