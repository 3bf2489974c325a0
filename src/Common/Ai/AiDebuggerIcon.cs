/*
 * Byte codes for the icon an AI debug view shows for an option; they match
 * IAiDebuggableOption.Icon, which is also a byte. The codes run from 0 to 21 with no gaps, and 0
 * is unknown. From 10 to 21 every code is a wielder action except levelupBuilding at 14.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
	public static class AiDebuggerIcon
	{
		public const byte unknown = 0;
		public const byte movement = 1;
		public const byte meleeAttack = 2;
		public const byte rangedAttack = 3;
		public const byte wait = 4;
		public const byte endTurn = 5;
		public const byte interact = 6;
		public const byte build = 7;
		public const byte research = 8;
		public const byte strategic = 9;
		public const byte wielderStrategic = 10;
		public const byte wielder = 11;
		public const byte wielderStashInBuilding = 12;
		public const byte wielderEjectFromBuilding = 13;
		public const byte levelupBuilding = 14;
		public const byte wielderRecruit = 15;
		public const byte wielderExplore = 16;
		public const byte wielderGather = 17;
		public const byte wielderOffend = 18;
		public const byte wielderDefend = 19;
		public const byte wielderArmyRecruit = 20;
		public const byte wielderPowerup = 21;
	}
}
