/*
 * Editor blueprint for a hostile encounter. Its serialized defaults are copied into fresh
 * overridable data for each entity, and it names the server and client component types that act on
 * that data. Auto-spawn defaults to on, and the commander defaults to nomadic raiders.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class IsHostileComponent : AbstractMapEntityComponentBlueprint
	{
		[SerializeField] private bool _autoSpawn = true;
		[SerializeField] private CommanderReference _commander = new CommanderReference(NeutralCommanderTypes.NomadicRaiders);
		/// <summary>
		/// All nine troop slots start with the same default value.
		/// </summary>
		[SerializeField] private TroopReference _troop1 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop2 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop3 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop4 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop5 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop6 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop7 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop8 = new TroopReference(1, 0, 1);
		[SerializeField] private TroopReference _troop9 = new TroopReference(1, 0, 1);
		[SerializeField] private string _battleMapName = "";

		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			// Only these fields are copied over. The other overridable fields, such as triggers,
			// team lists, surrounding and encounter name, keep the data class's own initializers.
			return new IsHostileComponentOverridableData
			{
				AutoSpawn = _autoSpawn,
				Commander = _commander,
				Troop1 = _troop1,
				Troop2 = _troop2,
				Troop3 = _troop3,
				Troop4 = _troop4,
				Troop5 = _troop5,
				Troop6 = _troop6,
				Troop7 = _troop7,
				Troop8 = _troop8,
				Troop9 = _troop9,
				BattleMapName = _battleMapName
			};
		}

		public override Type ServerComponentType => typeof(ServerIsHostileComponent);
		public override Type ClientComponentType => typeof(ClientIsHostileComponent);
	}
}
