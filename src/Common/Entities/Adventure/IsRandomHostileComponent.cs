/*
 * Editor blueprint for a hostile built from a random troop reference. It copies that reference and
 * the battle map name into new overridable data and names the random-hostile server and client
 * component types.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class IsRandomHostileComponent : AbstractMapEntityComponentBlueprint
	{
		[SerializeField] private RandomTroopReference _randomTroopReference;
		[SerializeField] private string _battleMapName = "";
		public override IMapEntityComponentOverridableData CreateOverridableData()
		{
			return new IsRandomHostileComponentOverridableData
			{
				RandomTroopReference = _randomTroopReference,
				BattleMapName = _battleMapName
			};
		}

		public override Type ServerComponentType => typeof(ServerIsRandomHostileComponent);
		public override Type ClientComponentType => typeof(ClientIsRandomHostileComponent);
	}
}
