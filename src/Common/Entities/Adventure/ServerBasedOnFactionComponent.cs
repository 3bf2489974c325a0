/*
 * Server based-on-faction component for the plain data type, with no extra data handling.
 */
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerBasedOnFactionComponent : AbstractServerBasedOnFactionComponent<BasedOnFactionComponentOverridableData>
	{
	}
}
