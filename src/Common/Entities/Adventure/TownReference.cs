/*
 * Serializable references that name a town, or a town or settlement, by string identifier, each
 * with a None sentinel constant.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
	[Serializable]
	public class TownReference
	{
		public const string None = "NoTownReference";
		public string Identifier;
	}
	[Serializable]
	public class TownOrSettlementReference
	{
		public const string None = "NoTownOrSettlementReference";
		public string Identifier;
	}
}
