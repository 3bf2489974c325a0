/*
 * Holds the common battle facade given at construction and exposes it through Facade.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Server.Battle
{
	public class Battle : IBattle
	{
		private ICommonBattleFacade _facade;

		public ICommonBattleFacade Facade => _facade;

		public Battle(ICommonBattleFacade facade)
		{
			_facade = facade;
		}
	}
}
